/*
 * Activates one of two GameObject lists according to the preferred physics engine: odeActors for
 * ODE, physxActors for PhysX. Awake applies the play-mode preference. A change is acted on only
 * when the preference differs from the last one recorded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Okay
{
    public class PhysicsEngineRequirements : AwakeInEditMode, ISaving, IPlayModeStateChanged, IPreferencesChanged
    {
        public List<GameObject> odeActors = new List<GameObject>();
        public List<GameObject> physxActors = new List<GameObject>();

        ODEAppSettings.PhysicsEngine _previouslyPreferredPhysicsEngine = ODEAppSettings.PhysicsEngine.None;

        void UpdateActors(ODEAppSettings.PhysicsEngine currentlyPreferredPhysicsEngine)
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.OnPreferencesChanged | OkayLogger.LogType.OnPlayModeStateChanged | OkayLogger.LogType.OnSaving, $"PhysicsEngineRequirements: {currentlyPreferredPhysicsEngine}", this);
            // The record starts at None, so a first call with None toggles nothing. Switching from
            // ODE to None deactivates both lists, because neither comparison matches.
            if (currentlyPreferredPhysicsEngine != _previouslyPreferredPhysicsEngine)
            {
                foreach (var a in odeActors)
                {
                    // The Unity null check skips empty or destroyed entries.
                    if (a)
                    {
                        a.SetActive(currentlyPreferredPhysicsEngine == ODEAppSettings.PhysicsEngine.ODE);
                    }
                }
                foreach (var a in physxActors)
                {
                    if (a)
                    {
                        a.SetActive(currentlyPreferredPhysicsEngine == ODEAppSettings.PhysicsEngine.PhysX);
                    }
                }
            }
            _previouslyPreferredPhysicsEngine = currentlyPreferredPhysicsEngine;
        }

        /// <summary>
        /// This does not update the recorded preference, so a later call with the same preference
        /// will not reactivate anything.
        /// </summary>
        [ContextMenu("Disable All Actors")]
        void DisableAllActors()
        {
            foreach (var a in odeActors)
            {
                if (a)
                {
                    a.SetActive(false);
                }
            }
            foreach (var a in physxActors)
            {
                if (a)
                {
                    a.SetActive(false);
                }
            }
        }

        public override void Awake()
        {
            UpdateActors(ODEAppSettings.PhysicsEnginePlay);
        }
    }
}
