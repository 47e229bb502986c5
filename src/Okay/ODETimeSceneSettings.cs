/*
 * Applies per-scene time settings once the active scene has loaded: fixed timestep, maximum
 * timestep and time scale. It then calls OnTimeValidate on every IHasTimeValidation component the
 * scene query returns. It also sets the target frame rate at Start and toggles pause from a
 * keyboard key each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Okay
{
    public class ODETimeSceneSettings : MonoSingleton<ODETimeSceneSettings>
    {
        [OkayReadOnlyIfPlaying]
        public float fixedDeltaTime = 0.01f;
        public float timeScale = 1.0f;

        public Key pauseKey = Key.P;
        bool _paused = false;

        float MaximumAllowedTimeStep => ODEAppSettings.MaximumAllowedTimestep;

        int TargetFrameRate => ODEAppSettings.TargetFrameRate;

        protected override void Awake()
        {
            base.Awake();
            StartCoroutine(SettingTime());
        }

        /// <summary>
        /// Polls once per frame until the active scene reports loaded, then applies the settings.
        /// </summary>
        IEnumerator SettingTime()
        {
            var scene = SceneExtension.GetActiveScene();
            while (!scene.isLoaded)
            {
                yield return null;
            }
            SetTime();
        }

        void Start()
        {
            Application.targetFrameRate = TargetFrameRate;
        }

        void Update()
        {
            // Each press flips pause once, however long the key is held.
            if (Keyboard.current != null && Keyboard.current[pauseKey].wasPressedThisFrame)
            {
                _paused = !_paused;
                // Resuming restores the timeScale field, not whatever Time.timeScale held before
                // pausing.
                Time.timeScale = (_paused) ? 0 : timeScale;
            }
        }

        public void OnValidate()
        {
            // Serialized data can hold a number outside the Key enum; such values fall back to P.
            if (!Enum.IsDefined(typeof(Key), pauseKey)) pauseKey = Key.P;
        }

        // We need to execute code after all other Awake().
        // In particular, after all ResetScale.Awake().
        void SetTime()
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.EventHandler | OkayLogger.LogType.OnTimeValidate, "ODETimeSceneSettings, <color=green>you can adjust what is logged in the console in Tools/Okay/Logger</color>", this);
            Time.fixedDeltaTime = fixedDeltaTime;
            Time.maximumDeltaTime = MaximumAllowedTimeStep;

            // Honours a pause that was toggled before the scene finished loading.
            Time.timeScale = (_paused) ? 0 : timeScale;

            var scene = SceneExtension.GetActiveScene();
            Debug.Assert(scene.isLoaded);
            var all = scene.GetAllComponents<IHasTimeValidation>(true);
            foreach (var c in all)
            {
                // Runs only after the Time values are set, so validators see the new timestep.
                c.OnTimeValidate();
            }
        }
    }
}
