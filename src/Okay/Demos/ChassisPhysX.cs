/*
 * Supplies the chassis velocity from the Unity Rigidbody on the same object, fetched in Awake.
 */
using UnityEngine;

namespace Okay.Demos
{
    [RequireComponent(typeof(Rigidbody))]
    public class ChassisPhysX : ChassisBase
    {
        Rigidbody _rb;

        void Awake()
        {
            _rb = gameObject.GetComponent<Rigidbody>();
        }

        protected override Vector3 GetLinearVelocity() => _rb.velocity;
    }
}
