/*
 * Drives a PhysX Rigidbody's mass properties from summed mass behaviours. Awake moves components
 * according to the rbAtCog rules, and the component is registered with ODEEngine while enabled.
 * Its after-reset-scales step sums the masses and copies mass, inertia and centre of mass to the
 * Rigidbody.
 */
using UnityEngine;

namespace Okay
{
    [RequireComponent(typeof(Rigidbody))]
    public class SumPhysXMassBehaviours : MonoBehaviour, IAfterResetScales
    {
        public RigidbodyAtCogPhysX rbAtCog = new RigidbodyAtCogPhysX();

        public ODEMass Mass
        {
            get { return rbAtCog.mass; }
            set { rbAtCog.mass = value; }
        }

        public float maxAngularVelocity = float.MaxValue;

        private void SetMass()
        {
            rbAtCog.SumMasses(transform);
            var rb = gameObject.GetComponent<Rigidbody>();
            var m = Mass;
            rb.mass = m.mass;
            rb.inertiaTensor = new Vector3(m.I.m00, m.I.m11, m.I.m22);
            rb.centerOfMass = m.cog;
            rb.maxAngularVelocity = maxAngularVelocity;
        }

        private void Awake()
        {
            rbAtCog.MoveComponents(transform);
        }

        public void OnEnable()
        {
            Debug.Assert(ODEEngine.Exists);
            ODEEngine.Instance.Register(this);
        }

        public void OnDisable()
        {
            if (ODEEngine.Exists)
            {
                ODEEngine.Instance.Unregister(this);
            }
        }

        public void InitAfterResetScales()
        {
            SetMass();
        }

        /// <summary>
        /// 31 is higher than ODEScaleMesh's order of 1 in the same ordering.
        /// </summary>
        public int GetInitAfterResetScalesOrder()
        {
            return 31;
        }
    }
}
