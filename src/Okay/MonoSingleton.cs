using UnityEngine;

namespace Okay
{
    /// <summary>
    /// One instance per scene. Awake registers the instance when none is found; before that,
    /// Instance finds the first enabled one on first use, so it also works before the instance's
    /// own Awake. It is null (Exists false) once the instance is destroyed.
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        static T s_instance;

        public static T Instance => s_instance ? s_instance : (s_instance = System.Array.Find(FindObjectsByType<T>(FindObjectsSortMode.None), t => t.enabled));

        public static bool Exists => Instance;

        protected virtual void Awake()
        {
            if (!Instance)
                s_instance = (T)this;
            else if (Instance != this)
                Debug.LogWarning("More than one " + typeof(T).Name + " in the scene", this);
        }
    }

    /// <summary>
    /// Singleton base of the engine; the engine's surfaceParameters are the default material.
    /// </summary>
    public class ODEEngine_Singleton<T> : ODEHasSurfaceParameters where T : ODEEngine_Singleton<T>
    {
        static T s_instance;

        public static T Instance => s_instance ? s_instance : (s_instance = FindFirstObjectByType<T>());

        public static bool Exists => Instance;

        /// <summary>Also finds an inactive engine, and one whose Awake has not run yet.</summary>
        public static T SafeInstance => Exists ? Instance : FindFirstObjectByType<T>(FindObjectsInactive.Include);

        protected virtual void Awake()
        {
            if (Instance != this)
                Debug.LogWarning("More than one " + typeof(T).Name + " in the scene", this);
        }
    }
}
