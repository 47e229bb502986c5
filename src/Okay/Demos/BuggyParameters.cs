/*
 * Converts turn and accelerate commands into wheel steering angles and motor targets, using sizes
 * and torques stored as an editable asset.
 */
using UnityEngine;

namespace Okay.Demos
{
    [CreateAssetMenu]
    public class BuggyParameters : ScriptableObject
    {
        [Tooltip("Revolutions per second")]
        public float maxVel = 8.0f;
        [Tooltip("Nm")]
        public float forward = 12.0f;
        [Tooltip("Nm")]
        public float neutral = 10.0f;
        [Tooltip("Nm")]
        public float reverse = 12.0f;
        [Tooltip("Deg")]
        public float maxSteerDeg = 60.0f;
        [Tooltip("Wheels, meters")]
        public float distFrontToBack = 0.7f;
        [Tooltip("Wheels, meters")]
        public float distLeftToRight = 0.5f;
        /// <summary>
        /// The right wheel gets command times maxSteerDeg, and the left wheel gets a smaller angle
        /// so that both wheel axes meet at one point on the rear axle line: left = 90 -
        /// atan2(distLeftToRight + distFrontToBack * tan(90 - right), distFrontToBack). With the
        /// defaults and a command of 1, right = 60, tan 30 = 0.577, atan2(0.904, 0.7) = 52.2, so
        /// left = 37.8. A negative command swaps the roles of the two wheels and negates both
        /// angles, and zero gives zero on both.
        /// </summary>
        public void GetSteering(float inTurnCommand, out float outLeftAngleDeg, out float outRightAngleDeg)
        {
            if (inTurnCommand > 0)
            {
                outRightAngleDeg = inTurnCommand * maxSteerDeg;
                outLeftAngleDeg = Mathf.Rad2Deg * Mathf.Atan2(distLeftToRight + distFrontToBack * Mathf.Tan(Mathf.Deg2Rad * (90 - outRightAngleDeg)), distFrontToBack);
                outLeftAngleDeg = 90.0f - outLeftAngleDeg;
            }
            else if (inTurnCommand < 0)
            {
                outLeftAngleDeg = -inTurnCommand * maxSteerDeg;
                outRightAngleDeg = Mathf.Rad2Deg * Mathf.Atan2(distLeftToRight + distFrontToBack * Mathf.Tan(Mathf.Deg2Rad * (90 - outLeftAngleDeg)), distFrontToBack);
                outRightAngleDeg = 90.0f - outRightAngleDeg;
                outLeftAngleDeg *= -1;
                outRightAngleDeg *= -1;
            }
            else
            {
                outLeftAngleDeg = 0;
                outRightAngleDeg = 0;
            }
        }

        /// <summary>
        /// Any positive command asks for +maxVel with forward torque scaled by the command, and any
        /// negative one asks for -maxVel with reverse torque scaled by its size. For example, 0.5
        /// gives 8 rev/s at 6 Nm and -0.25 gives -8 rev/s at 3 Nm. Zero gives a target of 0 with
        /// the full neutral torque, so the motor drives the wheel toward standstill.
        /// </summary>
        public void GetVelocityTorque(float inAccelerateCommand, out float outVelocity, out float outTorque)
        {
            outVelocity = 0f;
            outTorque = neutral;
            if (inAccelerateCommand > 0.0f)
            {
                outVelocity = maxVel;
                outTorque = inAccelerateCommand * forward;
            }
            else if (inAccelerateCommand < 0.0f)
            {
                outVelocity = -maxVel;
                outTorque = -inAccelerateCommand * reverse;
            }
        }
    }
}
