/*
 * Quaternion helpers for reading the vector part, flipping signs, and easing a rotation toward a
 * target by damping each component separately and then renormalising.
 */
using UnityEngine;

namespace Okay
{
    public static class QuaternionExtension
    {
        public static Vector3 xyz(this Quaternion q)
        {
            return new Vector3(q.x, q.y, q.z);
        }

        /// <summary>
        /// Conjugate, which for a unit quaternion is the inverse rotation.
        /// </summary>
        public static Quaternion invert_xyz(this Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        /// <summary>
        /// Negating all four components gives the same rotation.
        /// </summary>
        public static Quaternion invert_all(this Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, -q.w);
        }

        public static Quaternion transpose(this Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        public static Quaternion SmoothDamp(Quaternion rot, Quaternion target, ref Quaternion deriv, float smoothTime, float maxSpeed = Mathf.Infinity, float deltaTime = -1F)
        {
            // A negative deltaTime, the default, means this frame's Time.deltaTime is used; zero
            // returns rot with deriv untouched, which avoids dividing by zero below.
            if (deltaTime < 0F)
            {
                deltaTime = Time.deltaTime;
            }

            if (deltaTime == 0F)
            {
                return rot;
            }

            float dot = Quaternion.Dot(rot, target);

            // q and -q are the same rotation, so when the dot is not positive the target is
            // negated to damp along the shorter arc; a dot of -0.3 negates every component.
            float sign = dot > 0F ? 1F : -1F;
            target.x *= sign;
            target.y *= sign;
            target.z *= sign;
            target.w *= sign;

            // Smooth damp (nlerp approx)
            Vector4 result = new Vector4(
                    Mathf.SmoothDamp(rot.x, target.x, ref deriv.x, smoothTime, maxSpeed, deltaTime),
                    Mathf.SmoothDamp(rot.y, target.y, ref deriv.y, smoothTime, maxSpeed, deltaTime),
                    Mathf.SmoothDamp(rot.z, target.z, ref deriv.z, smoothTime, maxSpeed, deltaTime),
                    Mathf.SmoothDamp(rot.w, target.w, ref deriv.w, smoothTime, maxSpeed, deltaTime)
            ).normalized;

            // Derive the velocity from the normalized result
            float invDeltaTime = 1F / deltaTime;
            // The velocity is recomputed from the normalised step, so the deriv the caller keeps
            // matches the actual motion.
            deriv.x = (result.x - rot.x) * invDeltaTime;
            deriv.y = (result.y - rot.y) * invDeltaTime;
            deriv.z = (result.z - rot.z) * invDeltaTime;
            deriv.w = (result.w - rot.w) * invDeltaTime;

            return new Quaternion(result.x, result.y, result.z, result.w);
        }
    }
}
