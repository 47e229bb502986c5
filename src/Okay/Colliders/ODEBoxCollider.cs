using UnityEngine;

namespace Okay.Colliders
{
    /// <summary>
    /// Box shape; its pairs with planes, spheres, rays, meshes and terrains are computed by those
    /// colliders, and its mass by the base SetMass.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class ODEBoxCollider : ODECollider
    {
        [Tooltip("Size from attached UnityEngine Box")]
        [OkayReadOnly]
        public Vector3 size;

        public override void Awake()
        {
            base.Awake();
            typeName = "ODEBoxCollider";
        }

        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();
            var collider = gameObject.GetComponent<BoxCollider>();
            Debug.Assert(collider != null, this);
            size = collider.size;
        }
    }
}
