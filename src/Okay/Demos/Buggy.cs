/*
 * Drives a wheeled vehicle from two input axes. Each frame, the shared BuggyParameters asset turns
 * the turn and accelerate values into per-side steering angles and a target wheel velocity with
 * torque, and these go to every BuggyWheel. Awake creates the input actions and binds them to the
 * axes, so Awake must run before OnEnable enables them. Turn and Accelerate let other code set an
 * axis command and apply it immediately rather than on the next frame.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Okay.Demos
{
    public class Buggy : MonoBehaviour, IHasControls<VehicleControls>
    {
        public ChassisBase chassis;
        public BuggyWheel[] wheels;
        [Tooltip("Used by wheel ODE Finite Rotation and friction direction")]
        public Transform frontLeftWheelDir;
        [Tooltip("Used by wheel ODE Finite Rotation and friction direction")]
        public Transform frontRightWheelDir;
        public OkayAxis AccelerateAxis;
        public OkayAxis TurnAxis;
        public BuggyParameters parameters;

        private VehicleControls _vehicleControls;

        private void Awake()
        {
            _vehicleControls = new VehicleControls();
            AccelerateAxis.inputAction = _vehicleControls.vehicle.accelerate;
            TurnAxis.inputAction = _vehicleControls.vehicle.turn;
        }
        private void OnEnable()
        {
            _vehicleControls.Enable();
        }
        private void OnDisable()
        {
            _vehicleControls.Disable();
        }

        public VehicleControls GetControls() { return _vehicleControls; }

        private void Update()
        {
            parameters.GetSteering(TurnAxis.GetValue(), out float angleLeftDeg, out float angleRightDeg);
            parameters.GetVelocityTorque(AccelerateAxis.GetValue(), out float velocity, out float torque);

            foreach (BuggyWheel wheel in wheels)
            {
                wheel.UpdateWheel(velocity, torque, angleLeftDeg, angleRightDeg);
            }
        }

        public void Turn(float value)
        {
            TurnAxis.SetCommand(value);
            Update();
        }

        public void Accelerate(float value)
        {
            AccelerateAxis.SetCommand(value);
            Update();
        }
    }
}
