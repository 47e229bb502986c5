/*
 * Supplies the physics layer index for sleeping bodies: from the singleton when one exists, else
 * 8. At startup it warns when that layer is not named Sleeping.
 */
using UnityEngine;

namespace Okay
{
    public class ODELayerManager : MonoSingleton<ODELayerManager>
    {
        const int DEFAULT_LAYER_SLEEPING = 8;

        public static int LayerSleeping
        {
            get
            {
                if (ODELayerManager.Exists)
                {
                    return ODELayerManager.Instance.layerSleeping;
                }
                else
                {
                    return DEFAULT_LAYER_SLEEPING;
                }
            }
        }

        public int layerSleeping = DEFAULT_LAYER_SLEEPING;

        protected override void Awake()
        {
            base.Awake();
            // NameToLayer returns -1 for an unknown name, so a missing Sleeping layer also
            // triggers the warning.
            if (layerSleeping != LayerMask.NameToLayer("Sleeping"))
            {
                Debug.LogWarning("Layer " + layerSleeping.ToString() + " is used by ODE and should be named \"Sleeping\"", this);
            }
        }
    }
}
