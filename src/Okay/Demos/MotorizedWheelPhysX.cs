/*
 * Drives a wheel through two Unity ConfigurableJoints. angle01 receives the negated steering
 * angle, and motor12 receives the spin torque and the target velocity converted from revolutions
 * to radians per second.
 */
using UnityEngine;

namespace Okay.Demos
{
    public class MotorizedWheelPhysX : MotorizedWheelBase
    {
        public ConfigurableJoint angle01, motor12;

        public override void SetVelocity(float velocityRevSec)
        {
            motor12.SetTargetVelocityX(velocityRevSec * 2.0f * Mathf.PI);
        }

        public override void SetTorque(float torque)
        {
            motor12.SetTorqueX(torque);
        }
        public override void SetSteering(float angleDeg)
        {
            angle01.SetAngleX(-angleDeg);
        }
    }
}
