/*
 * Holds a surface-parameters reference; SharedSurfaceParameters reads it from whichever component
 * SurfaceParametersProvider returns, which is the component itself unless a subclass overrides the
 * provider.
 */
using Okay.Colliders;
using UnityEngine;

namespace Okay
{
    public class ODEHasSurfaceParameters : MonoBehaviour
    {
        [Tooltip( "Surface Parameters (physics material).\nSurfaceParameters are searched in the following order: ODE Collider, ODE Rigidbody, ODE Engine, until not null" )]
        public ODESurfaceParameters surfaceParameters;

        /// <summary>
        /// Subclasses override this to redirect SharedSurfaceParameters to another component's
        /// field.
        /// </summary>
        public virtual ODEHasSurfaceParameters SurfaceParametersProvider => this;
        public ODESurfaceParameters SharedSurfaceParameters => SurfaceParametersProvider.surfaceParameters;
    }
}
