/*
 * Singleton that keeps one camera from a list active and steps forward or backward through the
 * list, wrapping at either end. Other code reads the active camera through StaticGetCurrentCamera,
 * which falls back to the main camera when no manager exists.
 */
using UnityEngine;

namespace Okay.Demos
{
    public class CameraManager : MonoSingleton<CameraManager>
    {
        public Camera[] cameras;

        protected override void Awake()
        {
            // The base singleton setup runs only for a manager that is active and enabled.
            if (isActiveAndEnabled) base.Awake();
        }

        private int _currentCameraIndex = -1;

        void Start()
        {
            // The last camera found active becomes current. Every camera is then deactivated, and
            // only that one is switched back on.
            for (int i = 0; i < cameras.Length; i++)
            {
                if (cameras[i].isActiveAndEnabled)
                    _currentCameraIndex = i;
                cameras[i].gameObject.SetActive(false);
            }
            cameras[_currentCameraIndex].gameObject.SetActive(true);
        }

        public void PrevCamera()
        {
            cameras[_currentCameraIndex].gameObject.SetActive(false);
            // Adding Length - 1 instead of subtracting 1 keeps the index non-negative before the
            // modulo, e.g. index 0 of 3 cameras becomes 2.
            _currentCameraIndex += cameras.Length - 1;
            _currentCameraIndex %= cameras.Length;
            cameras[_currentCameraIndex].gameObject.SetActive(true);
        }

        public void NextCamera()
        {
            cameras[_currentCameraIndex].gameObject.SetActive(false);
            _currentCameraIndex++;
            _currentCameraIndex %= cameras.Length;
            cameras[_currentCameraIndex].gameObject.SetActive(true);
        }

        public void SwitchCamera()
        {
            NextCamera();
        }

        Camera CurrentCamera => cameras[_currentCameraIndex];

        public static Camera StaticGetCurrentCamera()
        {
            if (MonoSingleton<CameraManager>.Exists)
                return MonoSingleton<CameraManager>.Instance.CurrentCamera;
            else return Camera.main;
        }
    }
}
