// Stand-in for UnityEngine.Camera, Screen and SystemInfo (Unity is not on this machine): a perspective camera on the host's screen size; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_all = new List<Camera>();
        public Camera() { s_all.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;

        // The first enabled camera tagged "MainCamera", in creation order.
        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c == null);
                return s_all.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }

        float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        static float Aspect => (float)Screen.width / Screen.height;

        // Screen pixels (origin bottom left) to a ray from the near plane through that pixel.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = TanHalfFov;
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * t * Aspect, (2f * pos.y / Screen.height - 1f) * t, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        // World point to screen pixels; z is the depth in front of the camera (negative behind it).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = TanHalfFov;
            return new Vector3((p.x / (p.z * t * Aspect) + 1f) * 0.5f * Screen.width, (p.y / (p.z * t) + 1f) * 0.5f * Screen.height, p.z);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

    }

    public enum DeviceType { Handheld, Desktop }

    public static class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Desktop;
    }
}
