/*
 * Drives an ODE configurable joint as a steered, powered wheel. The second motor takes the target
 * velocity and torque, the first motor's stop takes the steering angle, and any changed value
 * wakes the joined bodies.
 */
using UnityEngine;
using Okay.Joints;

namespace Okay.Demos
{
    public class MotorizedWheelODE : MotorizedWheelBase
    {
        public ODEConfigurableJoint configurableJoint;

        public override void SetVelocity(float velocityRevSec)
        {
            // Revolutions per second become radians per second, so 8 rev/s is about 50.3 rad/s.
            float vel = velocityRevSec * (2.0f * Mathf.PI);
            // The old value must be compared before it is overwritten, which is why the wake check
            // comes first in each setter.
            WakeOnChange(configurableJoint.limot1.vel, vel);
            configurableJoint.limot1.vel = vel;
        }

        public override void SetTorque(float torque)
        {
            WakeOnChange(configurableJoint.limot1.tmax, torque);
            configurableJoint.limot1.tmax = torque;
        }

        public override void SetSteering(float angleDeg)
        {
            WakeOnChange(configurableJoint.limot0.stop, angleDeg);
            configurableJoint.limot0.stop = angleDeg;
        }

        /// <summary>
        /// A changed motor command wakes the joint's bodies, so a resting wheel drives off again.
        /// </summary>
        void WakeOnChange(float motorValue, float value)
        {
            if (motorValue == value)
                return;
            if (configurableJoint.body0)
                configurableJoint.body0.IsAwake = true;
            if (configurableJoint.body1)
                configurableJoint.body1.IsAwake = true;
        }
    }
}
