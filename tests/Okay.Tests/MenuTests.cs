/*
 * Drives the demo menus through the Menu scene. LoadMenu builds the scene and runs one frame, so
 * the UI's start-up code has run before tests look things up with FindFirstObjectByType. Tests
 * click buttons or call menu components, step frames, then read settings that outlive a scene,
 * such as ODEAppSettings, Time.timeScale, AudioListener.pause and PlayerPrefs-backed options; some
 * tests put these back before asserting. Slider binding, saved options and the delayed refresher
 * are tested in small scenes built for them.
 */
using System.Linq;
using Okay.Demos;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Okay.Tests
{
    public class MenuTests
    {
        static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

        static void LoadMenu()
        {
            TestScene.Load(() => Scenes.Build("Menu"));
            Host.Frame();
        }

        /// <summary>
        /// Texts of every TMP_Text under root in hierarchy order, so a row's cells can be compared
        /// as an array.
        /// </summary>
        static string[] Texts(Component root) => root.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();

        /// <summary>Registers a scene with a PhysicsEngineRequirements switching an ODE and a PhysX actor.</summary>
        [Fact]
        public void ScenesMenuFillsBothGridsAndAnOdeButtonLoadsItsSceneOnOde()
        {
            LoadMenu();
            var menu = Find<ScenesMenu>();
            // Each grid gets one button per registered scene, nine of each.
            Assert.Equal(9, menu.odeGrid.transform.childCount);
            Assert.Equal(9, menu.physxGrid.transform.childCount);
            var physxBike = menu.physxGrid.transform.Find("Motocross");
            // The PhysX Motocross entry is shown white and labelled but cannot be clicked.
            Assert.False(physxBike.GetComponent<Button>().interactable);
            Assert.Equal(Color.white, physxBike.GetComponent<Image>().color);
            Assert.Equal("Motocross", physxBike.GetComponentInChildren<TMP_Text>().text);

            // Cleared first, so the assertion shows the click itself chose ODE.
            ODEAppSettings.PhysicsEnginePlay = ODEAppSettings.PhysicsEngine.None;
            Scenes.Click("Buggy");
            Host.Frame();
            Assert.Equal("Buggy", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(ODEAppSettings.PhysicsEngine.ODE, ODEAppSettings.PhysicsEnginePlay);
            var colour = ODEAppSettings.VehicleColorPlay;
            // Read, then set back to Default before asserting, so a failure still leaves the
            // setting as later tests expect it.
            ODEAppSettings.VehicleColorPlay = ODEAppSettings.VehicleColor.Default;
            Assert.Equal(ODEAppSettings.VehicleColor.Red, colour);
            // The scene's engine switch has turned its ODE actor on.
            Assert.True(Find<PhysicsEngineRequirements>().odeActors[0].activeSelf);
        }

        [Fact]
        public void MainMenuPausesOnEveryPageButTheFirstAndItsKeyHidesTheUI()
        {
            LoadMenu();
            var menu = Find<MainMenu>();
            var pages = Find<UISwitcher>().transform;
            // Any page other than 0 pauses time and audio and hides the body masses.
            menu.Switch(1);
            Assert.Equal(0, Time.timeScale);
            Assert.True(AudioListener.pause);
            Assert.False(DrawMasses.Instance.enabled);
            Assert.False(pages.GetChild(0).gameObject.activeSelf);
            Assert.True(pages.GetChild(1).gameObject.activeSelf);
            // Switching to page 1 a second time and then to 0 must still undo the pause.
            menu.Switch(1);
            menu.Switch(0);
            Assert.Equal(1, Time.timeScale);
            Assert.False(AudioListener.pause);
            Assert.True(DrawMasses.Instance.enabled);

            // H is pressed and released over two frames; afterwards the whole page root is hidden.
            Keyboard.current.SetKey(Key.H, true);
            Host.Frame();
            Keyboard.current.SetKey(Key.H, false);
            Host.Frame();
            Assert.False(pages.gameObject.activeSelf);
        }

        [Fact]
        public void HelpPageListsOptionsDescriptionsAndTheBindingsOfEnabledComponents()
        {
            LoadMenu();
            // Added disabled, so the help page must leave out its controls.
            new GameObject("Resetter").AddComponent<SceneResetter>().enabled = false;
            Scenes.Click("Help");
            Host.Frame();
            var content = Find<HelpMenu>().content;
            var names = content.Cast<Transform>().Select(t => t.name).ToArray();
            // The first rows are the options header, one option, a description and the menu's own
            // controls, in that order.
            Assert.Equal(new[] { "Options", "Option 0", "test", "Menu" }, names.Take(4));
            Assert.Equal("Draw body masses", content.Find("Option 0/Button/Text (TMP)").GetComponent<TMP_Text>().text);
            Assert.Contains("ModifiersControls", names);
            Assert.DoesNotContain("BackStartControls", names);

            // translate has five bindings after its composite header: a row of three, then one of two.
            int row = System.Array.IndexOf(names, "translate");
            Assert.Equal(new[] { "translate", "<Gamepad>/leftStick", "<Keyboard>/w", "<Keyboard>/s" }, Texts(content.GetChild(row)));
            Assert.Equal(new[] { "<Keyboard>/a", "<Keyboard>/d", "" }, Texts(content.GetChild(row + 1)));
            // A composite header with parameters is dropped too.
            row = System.Array.IndexOf(names, "mouseDelta");
            Assert.Equal(new[] { "mouseDelta", "<Mouse>/delta/x", "<Mouse>/delta/y", "<Mouse>/scroll/y" }, Texts(content.GetChild(row)));
            // The page ends with a description line, its markup kept in the text.
            Assert.Equal("Press <b>modifier 1</b> to move the camera faster.", content.GetChild(names.Length - 1).GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void OnOffButtonWritesTheSavedOption()
        {
            LoadMenu();
            Scenes.Click("Help");
            Host.Frame();
            var option = Find<ButtonOnOff>();
            // The option starts off, and one click on its button turns the saved value on.
            Assert.False(SavedOption.GetValue("DrawBodyMasses"));
            option.transform.Find("Button").GetComponent<Button>().onClick.Invoke();
            Assert.True(SavedOption.GetValue("DrawBodyMasses"));
        }

        [Fact]
        public void SliderReadsAndWritesTheBoundMember()
        {
            BaseSliderWithBind<float> slider = null;
            TestScene.Load(() =>
            {
                Scenes.Build("Friction");
                var go = new GameObject("Force");
                // Builds the child layout the slider looks up by name: Name and Value texts and a
                // Slider.
                foreach (var n in new[] { "Name", "Value" }) new GameObject(n).AddComponent<TextMeshProUGUI>().transform.SetParent(go.transform);
                new GameObject("Slider").AddComponent<Slider>().transform.SetParent(go.transform);
                slider = go.AddComponent<SliderWithBind>();
                // Bound to the member force of FrictionProxy; writes end up on Demo_Friction.
                slider.targetComponent = Find<FrictionProxy>();
                slider.targetName = "force";
            });
            Host.Frame();
            var ui = slider.transform.Find("Slider").GetComponent<Slider>();
            // Shows the member's name and its value to three decimals.
            Assert.Equal(new[] { "force", "1.000" }, Texts(slider));
            Assert.Equal(1, ui.value);

            // Moving the UI slider writes through to the bound member and updates the value text.
            ui.value = 0.25f;
            Assert.Equal(0.25f, Find<Demo_Friction>().force);
            Assert.Equal("0.250", slider.transform.Find("Value").GetComponent<TMP_Text>().text);
            // 3 lies outside the slider's default 0 to 1 range, and the force ends at 1.
            slider.SetValue(3);
            Assert.Equal(1, Find<Demo_Friction>().force);
        }

        [Fact]
        public void SavedOptionKeepsTheOptionAndActivateAppliesIt()
        {
            GameObject masses = null;
            TestScene.Load(() =>
            {
                masses = new GameObject("Masses");
                new GameObject("Activate").AddComponent<ActivateAccordingToSavedOption>().go = masses;
                new GameObject("Option").AddComponent<SavedOption>();
            });
            Host.Frame();
            // The option starts false, so the target is inactive; setting it true activates the
            // target on the next frame.
            Assert.False(masses.activeSelf);
            Find<SavedOption>().Value = true;
            Host.Frame();
            Assert.True(masses.activeSelf);
            Assert.True(Find<SavedOption>().Value);
        }

        [Fact]
        public void SwitcherShowsOnePageAndTheRefresherUpdatesItsControls()
        {
            LoadMenu();
            var switcher = Find<UISwitcher>();
            // -2 is no page index, so a listener that never fired cannot pass as 1.
            int selected = -2;
            switcher.onSelectionChange.AddListener(i => selected = i);
            switcher.SetActiveUIIndex(1);
            Host.Frame();
            Assert.Equal(1, selected);
            // Only the selected page is active.
            Assert.Equal(new[] { false, true }, switcher.transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));

            var option = Find<ButtonOnOff>();
            Host.Run(15);
            // The option is changed under the UI; RefreshAllDelayed does not show it at once, so
            // the light is still off after 10 runs and on after 20 more.
            PlayerPrefs.SetInt("DrawBodyMasses", 1);
            Find<UIRefresher>().RefreshAllDelayed();
            Host.Run(10);
            var light = option.transform.Find("Button/Light").GetComponent<Image>();
            Assert.Equal(option.style.lightColorOFF, light.color);
            Host.Run(20);
            Assert.Equal(option.style.lightColorON, light.color);
        }
    }
}
