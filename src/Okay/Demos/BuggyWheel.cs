/*
 * Forwards the buggy's shared drive commands to the MotorizedWheelBase on the same object, picking
 * the steering angle by wheel position.
 */
using UnityEngine;

namespace Okay.Demos
{
    public class BuggyWheel : MonoBehaviour
    {
        public BuggyWheelType wheelType = BuggyWheelType.None;
        public enum BuggyWheelType
        {
            None,
            FrontLeft,
            FrontRight,
            RearLeft,
            RearRight
        }

        void Awake()
        {
            // The wheel component is fetched once here, and UpdateWheel relies on it being
            // present; the assert only flags a missing one.
            _motorizedWheelBase = gameObject.GetComponent<MotorizedWheelBase>();
            Debug.Assert(_motorizedWheelBase);
        }

        public void UpdateWheel(float velocity, float torque, float leftAngleDeg, float rightAngleDeg)
        {
            // Only the two front types steer, while rear and None wheels keep whatever steering
            // they had but still get velocity and torque.
            switch (wheelType)
            {
                case BuggyWheelType.FrontLeft:
                    {
                        _motorizedWheelBase.SetSteering(leftAngleDeg);
                    }
                    break;
                case BuggyWheelType.FrontRight:
                    {
                        _motorizedWheelBase.SetSteering(rightAngleDeg);
                    }
                    break;
            }

            _motorizedWheelBase.SetVelocity(velocity);
            _motorizedWheelBase.SetTorque(torque);
        }

        private MotorizedWheelBase _motorizedWheelBase;
    }
}
