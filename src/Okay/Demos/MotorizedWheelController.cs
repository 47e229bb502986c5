/*
 * Lets a scene turn a wheel motor on or off and set its steering through properties that forward
 * each change to the MotorizedWheelBase on the same object.
 */
using UnityEngine;

namespace Okay.Demos
{
    /// <summary>
    /// To control a wheel with an angular motor and a steering controller
    /// </summary>
    public class MotorizedWheelController : MonoBehaviour
    {
        [Tooltip("Velocity in revolutions per second when the angular motor is ON")]
        public float velocityWhenON = 1.0f;
        public bool isON = true;

        /// <summary>
        /// The component is looked up on every access, so no reference is cached.
        /// </summary>
        private MotorizedWheelBase MotorizedWheel { get => gameObject.GetComponent<MotorizedWheelBase>(); }

        void Start()
        {
            IsON = isON; // init current state
        }

        public bool IsON
        {
            get { return isON; }
            set
            {
                isON = value;
                // Turning the motor off sets a target velocity of 0 and leaves the torque limit as
                // it was.
                MotorizedWheel.SetVelocity(isON ? velocityWhenON : 0.0f);
            }
        }

        [Range(-85.0f, 85.0f)]
        public float Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                MotorizedWheel.SetSteering(_angle);
            }
        }

        private float _angle = 0.0f;
    }
}
