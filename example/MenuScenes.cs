// The demo menu: a scenes page (ScenesMenu) and a help page (HelpMenu) that MainMenu switches,
// with the camera, the input modifiers and the options the help page shows.
using Okay;
using Okay.Demos;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The menu's entries: one per demo scene and the bike, with the engines each runs on.</summary>
    public static GotoSceneSettings SceneSettings()
    {
        // The settings object is built in code with CreateInstance, not loaded from an asset, so
        // each call returns a fresh list of entries.
        var settings = ScriptableObject.CreateInstance<GotoSceneSettings>();
        // Each call appends one entry in call order. The entry's name also serves as its scene
        // name, ODE is always on, and PhysX is on unless the caller passes false.
        void Add(string name, Color color, ODEAppSettings.VehicleColor vehicle = ODEAppSettings.VehicleColor.Default, bool physX = true) =>
            settings.sceneNameAndParameters.Add(new GotoSceneSettings.SceneNameAndParameter
                { name = name, sceneName = name, buttonColor = color, vehicleColor = vehicle, ode = true, physX = physX });
        var blue = new Color(0.6f, 0.8f, 1, 1);
        var green = new Color(0.6f, 1, 0.6f, 1);
        var orange = new Color(1, 0.8f, 0.5f, 1);
        Add("Profile", blue);
        Add("Friction", blue);
        Add("Chain", blue);
        Add("Drop Ball", green);
        Add("Drop Stuff", green);
        Add("Hand", green);
        Add("Buggy", orange, ODEAppSettings.VehicleColor.Red);
        Add("Motorized Wheel", orange);
        // Motocross is the one entry with physX: false, so it gets no PhysX entry.
        Add("Motocross", orange, ODEAppSettings.VehicleColor.Blue, physX: false);
        return settings;
    }

    static void Menu()
    {
        Engine();
        // Utils is added here without OkayGUI, unlike the demo scenes' DemoFrame.
        new GameObject("Utils").AddComponent<Utils>();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>();
        camera.transform.position = new Vector3(0, 2, -8);
        new GameObject("Menu").AddComponent<SceneDescription>().description =
            "Pick a scene: a button of the ODE column plays it on the ODE engine, one of the PhysX column on PhysX.";
        // The help page's single option is a prefab whose SavedOption is named "DrawBodyMasses".
        ODEAppSettings.OptionPrefabs = new[] { OptionPrefab("DrawBodyMasses", "Draw body masses") };

        var canvas = UIObject("Canvas", null);
        var mainMenu = canvas.AddComponent<MainMenu>();
        var refresher = canvas.AddComponent<UIRefresher>();
        var pages = UIObject("Pages", canvas).AddComponent<UISwitcher>();
        // Every page change on the switcher refreshes the whole UI through the canvas's
        // UIRefresher.
        pages.onSelectionChange.AddListener(page => refresher.RefreshAll());

        var scenes = UIObject("Scenes", pages.gameObject).AddComponent<ScenesMenu>();
        scenes.gotoSceneSettings = SceneSettings();
        // The button prefab gets an empty label, with the Image, the "Text (TMP)" child and the
        // Button that AddButton adds.
        scenes.buttonPrefab = Host.NewPrefab("Scene Button");
        AddButton(scenes.buttonPrefab, "");
        scenes.odeGrid = UIObject("ODE", scenes.gameObject).AddComponent<GridLayoutGroup>();
        scenes.physxGrid = UIObject("PhysX", scenes.gameObject).AddComponent<GridLayoutGroup>();
        // Help is made second under Pages, after Scenes. This button calls Switch(1), and Back
        // below calls Switch(0).
        AddButton(UIObject("Help", scenes.gameObject), "Help").onClick.AddListener(() => mainMenu.Switch(1));

        var help = UIObject("Help", pages.gameObject).AddComponent<HelpMenu>();
        // The cast holds because UIObject adds a RectTransform, which stands in for the object's
        // Transform.
        help.content = (RectTransform)UIObject("Content", help.gameObject).transform;
        AddButton(UIObject("Back", help.gameObject), "Back").onClick.AddListener(() => mainMenu.Switch(0));
    }

    static GameObject UIObject(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // The RectTransform goes on before parenting, and SetParent with false keeps its local
        // values.
        go.AddComponent<RectTransform>();
        // A null parent leaves the object at the scene root, as the canvases here are.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>A Button with its Image and a "Text (TMP)" child.</summary>
    static Button AddButton(GameObject go, string text)
    {
        go.AddComponent<Image>();
        var label = UIObject("Text (TMP)", go).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return go.AddComponent<Button>();
    }

    /// <summary>An option of the help page: a SavedOption and an on/off button bound to its Value.</summary>
    static GameObject OptionPrefab(string optionName, string displayName)
    {
        var go = Host.NewPrefab("Option " + optionName);
        var option = go.AddComponent<SavedOption>();
        option.optionName = optionName;
        // nameof keeps the bound member name in step with SavedOption.Value if it is renamed.
        OnOffButton(go, option, nameof(SavedOption.Value), displayName);
        return go;
    }

    /// <summary>An on/off button on the object, its "Button" with a "Light", bound to the target's member.</summary>
    static void OnOffButton(GameObject go, Component target, string member, string displayName)
    {
        go.AddComponent<Image>();
        // This builds go, then its child "Button" with an Image, an empty label and a Button, then
        // a "Light" child with its own Image.
        UIObject("Light", AddButton(UIObject("Button", go), "").gameObject).AddComponent<Image>();
        // Each on/off button gets a new ButtonOnOffStyle instance of its own.
        var onOff = go.AddComponent<ButtonOnOff>();
        (onOff.style, onOff.targetComponent, onOff.targetName, onOff.displayName) = (ScriptableObject.CreateInstance<ButtonOnOffStyle>(), target, member, displayName);
    }
}
