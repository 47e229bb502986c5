/*
 * Flies the camera from mouse, wheel and gamepad input, read through an input-action set that is
 * created in Awake and enabled or disabled along with the component. Mouse values are applied as
 * they are each frame, while gamepad values are scaled by delta time. Holding modifier 1 makes
 * translation five times faster.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Okay.Demos
{
    [HelpURL("https://docs.physics-addon.example/documentation/")]
    public class CameraController : MonoBehaviour
    {
        public float rotationSpeedMouse = 0.25f;
        public float rotationSpeedGamepad = 100.0f;
        public float translationSpeedMouse = 0.025f;
        public float translationSpeedGamepad = 10.0f;
        public float wheelSpeed = 0.5f;

        [OkayDescription("Press <b>modifier 1</b> to move the camera faster.")]
        CameraControls _cameraControls;

        void Start()
        {
            this.enabled = true;
        }

        /// <summary>
        /// Translation multiplier is 5 while modifier 1 is held and 1 otherwise; rotation does not
        /// use it.
        /// </summary>
        float Speed => MonoSingleton<InputsModifiers>.Instance.Modifier1_Pressed ? 5 : 1;

        private void Awake()
        {
            _cameraControls = new CameraControls();
        }

        void OnEnable()
        {
            _cameraControls.Enable();
        }

        void OnDisable()
        {
            _cameraControls.Disable();
        }

        void Update()
        {
            // While the time scale is zero the camera ignores all input.
            if (Time.timeScale == 0)
                return;
            // Mouse delta is already normalized in pixel count. We must not use delta time here,
            // to avoid that motion depends on frame rate.
            Vector3 mouse = _cameraControls.controls.mouseDelta.ReadValue<Vector3>();
            // Full stick deflection turns the camera at rotationSpeedGamepad degrees per second,
            // e.g. 100 degrees after one second of frames.
            Vector2 rotationDelta = _cameraControls.controls.rotate.ReadValue<Vector2>() * (rotationSpeedGamepad * Time.deltaTime);
            if (_cameraControls.controls.mouseRotate.IsPressed())
            {
                rotationDelta.x += mouse.x * rotationSpeedMouse;
                rotationDelta.y += mouse.y * rotationSpeedMouse;
            }
            // Horizontal input yaws around the Y axis. Vertical input pitches around the X axis
            // and is subtracted so that moving up tilts the view up.
            Vector3 rotationAngle = transform.eulerAngles;
            rotationAngle.y += rotationDelta.x;
            rotationAngle.x -= rotationDelta.y;
            transform.eulerAngles = rotationAngle;

            if (_cameraControls.controls.mouseTranslate.IsPressed())
            {
                // Dragging moves the camera against the mouse along its own right axis and world
                // up, e.g. 10 pixels to the right at default speed shifts it 0.25 units left.
                transform.position += transform.right * (mouse.x * -translationSpeedMouse * Speed);
                transform.position += Vector3.up * (mouse.y * -translationSpeedMouse * Speed);
            }
            // Note that we use the normalized mouse wheel value, yet we do not use delta time
            // because the value is dependent on frame rate.
            transform.position += transform.forward * (mouse.z * wheelSpeed * Speed);

            var dpad = _cameraControls.controls.translate.ReadValue<Vector2>();
            // Stick input maps to the camera's local X and Z axes, so forward motion follows the
            // current pitch, while elevate always moves along world up.
            transform.position += transform.TransformDirection(dpad.x, 0, dpad.y) *
                (translationSpeedGamepad * Speed * Time.deltaTime);
            transform.position += Vector3.up * (_cameraControls.controls.elevate.ReadValue<float>() *
                translationSpeedGamepad * Speed * Time.deltaTime);
        }
    }
}
