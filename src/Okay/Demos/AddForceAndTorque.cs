/*
 * Each physics step, pushes the ODE body and the Unity rigidbody found on this object or its
 * parents with a constant force and torque, skipping any body that is kinematic.
 */
using UnityEngine;

namespace Okay.Demos
{
    public class AddForceAndTorque : MonoBehaviour
    {
        public Vector3 force;
        public Vector3 torque;

        void FixedUpdate()
        {
            ODERigidbody odeBody = gameObject.GetComponentInParent<ODERigidbody>();
            if (odeBody && !odeBody.isKinematic)
            {
                // Applying the force at this object's position rather than at the body's centre of
                // mass also adds a turning effect when the two differ.
                odeBody.AddForceAtPosition(force, transform.position);
                odeBody.AddTorque(torque);
            }
            Rigidbody physXBody = gameObject.GetComponentInParent<Rigidbody>();
            if (physXBody && !physXBody.isKinematic)
            {
                physXBody.AddForceAtPosition(force, transform.position);
                physXBody.AddTorque(torque);
            }
        }
    }
}
