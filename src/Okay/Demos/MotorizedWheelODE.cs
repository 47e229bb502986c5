using UnityEngine;
using Okay.Joints;

namespace Okay.Demos
{
    public class MotorizedWheelODE : MotorizedWheelBase
    {
        public ODEConfigurableJoint configurableJoint;

        public override void SetVelocity(float velocityRevSec)
        {
            // Converts rev/s to rad/s; 8 rev/s gives about 50.27 rad/s.
            configurableJoint.limot1.vel = velocityRevSec * (2.0f * Mathf.PI);
        }

        public override void SetTorque(float torque)
        {
            configurableJoint.limot1.tmax = torque;
        }

        public override void SetSteering(float angleDeg)
        {
            // Steering is held by putting the stop of the first motor axis at the target angle.
            configurableJoint.limot0.stop = angleDeg;
        }
    }
}
