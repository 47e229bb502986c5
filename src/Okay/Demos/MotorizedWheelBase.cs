using UnityEngine;

namespace Okay.Demos
{
    /// <summary>
    /// To control a wheel with an angular motor and a steering controller
    /// </summary>
    public abstract class MotorizedWheelBase : MonoBehaviour
    {
        /// <summary>
        /// Velocity is in revolutions per second, steering is in degrees.
        /// </summary>
        public abstract void SetVelocity(float velocityRevSec);
        public abstract void SetTorque(float torque);
        public abstract void SetSteering(float angleDeg);
    }
}
