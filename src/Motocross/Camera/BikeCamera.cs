/*
 * Turns the camera rig about the vertical axis to follow the bike's heading, plus a yaw offset the
 * player steers. Awake takes the control bindings from a parent and finds the child camera. Update
 * adds to or subtracts from the offset while a camera button is held. FixedUpdate reads the bike's
 * flattened heading, eases the current yaw toward heading plus offset, and applies yaw only.
 */
using System;
using Okay;
using Okay.Demos;
using UnityEngine;
using UnityEngine.InputSystem.OnScreen;

namespace Motocross.Camera
{
    public class BikeCamera : MonoBehaviour
    {   
        /// <summary>
        /// VehicleCameraControls a PlayerInput component (input delegate)
        /// </summary>
        private VehicleCameraControls _vehicleCameraControls;
        
        /// <summary>
        /// Transform which represents the MAIN FRAME of the bike (not the camera)
        /// </summary>
        public Transform mainFrame;
        public Transform target;

        internal float _currentRotY;
        internal float _velY;

        private UnityEngine.Camera _camera;
        internal float manualRotY;
        public float manualRotVel = 90f;

        private void Awake()
        {
            _vehicleCameraControls = GetComponentInParent<IHasControls<VehicleCameraControls>>().GetControls();
            _camera = GetComponentInChildren<UnityEngine.Camera>();
        }

        public void Start()
        {
            manualRotY = transform.eulerAngles.y;
            ResetCamera();
        }

        private void ResetCamera()
        {
            // reset to looking in the direction of travel
            Vector3 forward = mainFrame.forward;
            forward.y = 0f;
            forward.Normalize();
            target.forward = forward;

            _currentRotY = target.eulerAngles.y + manualRotY;

            transform.eulerAngles = new Vector3(0, _currentRotY, 0);
            _velY = 0;
        }

        public void Update()
        {
            
            if (_vehicleCameraControls.controls.cameraLeft.IsPressed())
            {
                // Scaling by deltaTime gives a steady rate in degrees per second: at 90 and 60
                // fps, each frame adds 1.5 degrees.
                manualRotY += manualRotVel * Time.deltaTime;
            }
            
            if (_vehicleCameraControls.controls.cameraRight.IsPressed())
            {
                manualRotY -= manualRotVel * Time.deltaTime;
            }
        }

        public void FixedUpdate()
        {
            // The right axis is used because pitching the bike, even nose straight up, leaves it
            // unchanged, so the heading stays defined.
            Vector3 right = mainFrame.right;
            right.y = 0f;
            right.Normalize();
            target.right = right;
            
            float rotY = target.eulerAngles.y;
            // The angle version takes the shortest way across 0/360; the 1 second smooth time sets
            // the lag, and the huge max speed imposes no cap.
            _currentRotY = Mathf.SmoothDampAngle(_currentRotY, rotY + manualRotY, ref _velY, 1f, 1e+09f, Time.fixedDeltaTime);
            transform.eulerAngles = new Vector3(0, _currentRotY, 0);
        }

        private void NextCamera()
        {
            // Snaps to the nearest multiple of 90 before stepping: 100 gives 1.11, rounds to 1,
            // becomes 90, then 180.
            manualRotY /= 90f;
            manualRotY = Mathf.Round(manualRotY);
            manualRotY *= 90f;
            
            manualRotY += 90f;
        }
        
        private void PrevCamera()
        {
            manualRotY /= 90f;
            manualRotY = Mathf.Round(manualRotY);
            manualRotY *= 90f;

            manualRotY -= 90f;
        }

    }
}
