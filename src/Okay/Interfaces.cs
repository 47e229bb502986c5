/*
 * Declares small callback and capability interfaces that components implement, so other code can
 * reach scene, validation, UI, target and editor hooks without knowing the concrete types.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Okay
{
    public interface IActiveSceneChanged
    {
        /// <summary>
        /// The parameters match Unity's SceneManager.activeSceneChanged callback of two scenes.
        /// </summary>
        void OnActiveSceneChanged_PlayMode(Scene scene0, Scene scene1);
    }

    public interface IAfterResetScales
    {
        void InitAfterResetScales();
        /// <summary>
        /// Returns an order value that goes with the InitAfterResetScales call.
        /// </summary>
        int GetInitAfterResetScalesOrder();
    }

    /// <summary>
    /// Groups asset loading, asset creation, dirty marking and progress bar calls into one
    /// interface that other code calls through.
    /// </summary>
    public interface IEditorFunctionalities
    {
        T LoadAssetAtPath<T>(string assetPath) where T : Object;
        void SetDirty(Object target);
        void CreateAsset(Object asset, string path);
        void DisplayProgressBar(string title, string info, float progress);
        void ClearProgressBar();
    }

    public interface IFixReferences
    {
        void FixReferences();
    }

    /// <summary>
    /// T is covariant, so an implementation for a derived type can be used as one for its base
    /// type.
    /// </summary>
    public interface IHasControls<out T>
    {
        T GetControls();
    }

    public interface IHasRefreshUI
    {
        void RefreshUI();
    }

    public interface IHasTargetComponent
    {
        Component GetTargetComponent();
        System.Type GetTargetType();
    }

    public interface IHasTargetGameObject
    {
        GameObject GetTargetGameObject();
    }

    public interface IHasTimeValidation
    {
        /// <summary>
        /// SurfaceParametersTestCombine implements this to pass validation on to its surface
        /// assets.
        /// </summary>
        void OnTimeValidate();
    }

    public interface IHasUserGuideImage
    {
        string GetUserGuideImage();
    }

    public interface IHasUserGuideText
    {
        string GetUserGuideText();
    }

    public interface IHasValidate
    {
        void OnValidate();
    }

    public interface ISceneLoaded
    {
        /// <summary>
        /// The parameters match Unity's SceneManager.sceneLoaded callback.
        /// </summary>
        void OnSceneLoaded(Scene arg0, LoadSceneMode arg1);
    }
}

namespace Okay
{
    /// <summary>Marks components whose data is handled when the scene is saved (editor).</summary>
    public interface ISaving
    {
    }

    /// <summary>Marks components told when play mode starts or stops (editor).</summary>
    public interface IPlayModeStateChanged
    {
    }

    /// <summary>Marks components told when the preferences change (editor).</summary>
    public interface IPreferencesChanged
    {
    }

    /// <summary>Marks objects that create assets (editor).</summary>
    public interface ICreateAssets
    {
    }
}

namespace OkayMathematics
{
}
