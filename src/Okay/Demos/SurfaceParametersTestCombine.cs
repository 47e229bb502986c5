/*
 * Also runs in edit mode, recombining two ODE surface parameter assets into a third every frame so
 * the Combine result can be watched while the inputs are edited. Validation is passed to the two
 * input assets on Awake and on OnValidate.
 */
using Okay.Colliders;
using UnityEngine;

namespace Okay.Demos
{
    [ExecuteInEditMode]
    public class SurfaceParametersTestCombine : MonoBehaviour, IHasTimeValidation
    {
        void Awake()
        {
            OnTimeValidate();
        }
        void Update()
        {
            // Combine runs only when all three slots are assigned, so an empty slot just stops the
            // update.
            if (IsValid)
            {
                ODESurfaceParameters.Combine(surfaceParameters0, surfaceParameters1, combined);
            }
        }
        bool IsValid { get => (surfaceParameters0 != null) && (surfaceParameters1 != null) && (combined != null); }

        public void OnValidate()
        {
            OnTimeValidate();
        }

        public void OnTimeValidate()
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.OnTimeValidate, nameof(SurfaceParametersTestCombine), this);
            if (surfaceParameters0 != null) surfaceParameters0.OnValidate();
            if (surfaceParameters1 != null) surfaceParameters1.OnValidate();
        }

        public ODESurfaceParameters surfaceParameters0;
        public ODESurfaceParameters surfaceParameters1;
        public ODESurfaceParameters combined;
    }
}
