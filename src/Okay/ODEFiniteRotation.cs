/*
 * Advances a body orientation by one timestep, rotating exactly about a chosen axis and
 * approximately about the rest. The angular velocity is split into its part along the axis from
 * axisDescription and the perpendicular remainder. The axial part becomes a closed-form
 * quaternion, the remainder a first-order additive step, and the result is renormalised.
 */
using UnityEngine;

namespace Okay
{
    public class ODEFiniteRotation : MonoBehaviour, IHasUserGuideText
    {
        public AxisDescription axisDescription;

        public string GetUserGuideText()
        {
            return @"Controls the way a body's orientation is updated at each timestep.
By default, without this component,  an <b>infinitesimal</b> orientation update is used.
This is fast to compute, but it can occasionally cause inaccuracies for bodies that are rotating at high speed, especially when those bodies are joined to other bodies.
This is the default for every new body that is created.

Using this component a <b>finite</b> orientation update is used.
This is more costly to compute, but will be more accurate for high speed rotations.

Note however that high speed rotations can result in many types of error in a simulation, and the finite mode will only fix one of those sources of error.";
        }

        private Vector3 FiniteRotationAxis()
        {
            Debug.Assert(axisDescription.IsValid(), this);
            return axisDescription.GetAxis();
        }

        /// <summary>
        /// The series 1 - x²/6 near zero avoids dividing by zero; Sinc(0) is 1.
        /// </summary>
        static float Sinc(float x) { if (Mathf.Abs(x) < 0.0001f) { return 1.0f - x * x * 0.1666667f; } else return Mathf.Sin(x) / x; }

        public UnityEngine.Quaternion ComputeRotation(UnityEngine.Quaternion q, UnityEngine.Vector3 currentAngularVelocity, float h)
        {
            var axis = FiniteRotationAxis();
            float omegaAxis = UnityEngine.Vector3.Dot(axis, currentAngularVelocity);
            // This is a projection onto the axis, exact only when the axis is unit length.
            var omegaPlus = axis * omegaAxis;
            var omegaMinus = currentAngularVelocity - omegaPlus;

            h *= 0.5f;
            // From here h holds half the step. Example: axis (0,1,0), ω (0,2,0) and h 0.01 give
            // theta 0.01, w cos 0.01 and y 2·Sinc(0.01)·0.005, which is sin 0.01.
            float theta = omegaAxis * h;
            UnityEngine.Quaternion finiteRotation;
            finiteRotation.w = Mathf.Cos(theta);
            var ff = Sinc(theta) * h;
            finiteRotation.x = omegaPlus.x * ff;
            finiteRotation.y = omegaPlus.y * ff;
            finiteRotation.z = omegaPlus.z * ff;
            q = finiteRotation * q;

            var dq = Vector3Extension.DQfromW(omegaMinus, q);
            q.w += h * dq.w;
            q.x += h * dq.x;
            q.y += h * dq.y;
            q.z += h * dq.z;
            // The additive step leaves q off unit length; normalising restores it.
            return q.normalized;
        }
    }
}
