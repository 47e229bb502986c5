/*
 * Switches the main menu's UI pages and lets a key toggle the whole UI. Index 0 resumes time and
 * audio and shows the mass labels, and any other index pauses both and hides the labels.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Okay.Demos
{
    public class MainMenu : MonoBehaviour
    {
        void Awake()
        {
            switcher = gameObject.GetComponentInChildren<UISwitcher>();
            Debug.Assert(switcher, this);
        }
        void Update()
        {
            // Keyboard.current is null when no keyboard is present, and setting Key.None turns the
            // shortcut off.
            if ((hideUIKey != Key.None) && Keyboard.current != null && Keyboard.current[hideUIKey].wasPressedThisFrame)
            {
                switcher.gameObject.SetActive(!switcher.gameObject.activeSelf);
            }
        }
        public void Switch(int index)
        {
            SetGamePaused(index != 0);

            if (DrawMasses.Exists)
            {
                DrawMasses.Instance.enabled = (index == 0);
            }

            switcher.SetActiveUIIndex(index);
        }

        /// <summary>
        /// The time-scale checks make repeated calls harmless. Pausing twice keeps the first saved
        /// scale, such as 1, instead of saving 0, and resuming restores only when time is actually
        /// stopped.
        /// </summary>
        private void SetGamePaused(bool paused)
        {
            if (paused && (Time.timeScale != 0))
            {
                _previousTimeScale = Time.timeScale;
                Time.timeScale = 0;
                AudioListener.pause = true;
            }
            else if (!paused && (Time.timeScale == 0f))
            {
                Time.timeScale = _previousTimeScale;
                AudioListener.pause = false;
            }
        }

        public Key hideUIKey = Key.H;
        private UISwitcher switcher;
        private float _previousTimeScale;
    }
}
