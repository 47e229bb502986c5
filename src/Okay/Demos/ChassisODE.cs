/*
 * Supplies the chassis velocity from the ODE rigidbody's current linear velocity, fetched once in
 * Awake.
 */
using UnityEngine;

namespace Okay.Demos
{
    [RequireComponent(typeof(ODERigidbody))]
    public class ChassisODE : ChassisBase
    {
        ODERigidbody _rb;

        void Awake()
        {
            _rb = gameObject.GetComponent<ODERigidbody>();
        }

        protected override Vector3 GetLinearVelocity() => _rb.velocities.current.linear;
    }
}
