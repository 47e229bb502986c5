/*
 * Tracks the angle of this transform's thisRight axis in the plane spanned by refRight and refUp,
 * in radians, unwrapped so that full turns accumulate.
 */
using OkayMathematics;
using UnityEngine;

namespace Okay.Joints
{
	public class ODEMeasureAngle : MonoBehaviour
	{
		public AxisDescription refRight;

		public AxisDescription refUp;

		public Axis thisRight;

		[OkayReadOnly] public double angle;

		private double GetAngle()
		{
			double alongRight = Vector3.Dot(transform.GetAxis(thisRight), refRight.GetAxis());
			double alongUp = Vector3.Dot(transform.GetAxis(thisRight), refUp.GetAxis());
			// The negated atan2 of the two components gives a reading within ±π.
			return -System.Math.Atan2(alongUp, alongRight);
		}

		private void Start()
		{
			angle = GetAngle();
		}

		double mod(double x, double m)
		{
			return (x % m + m) % m;
		}

		void FixedUpdate()
		{
			// Wraps the change into ±π so that crossing the seam adds a small step, not a full
			// turn. Example: angle 3.1, new reading -3.1, diff -6.2, plus 2π gives 0.083.
			double diff = GetAngle() - mod(angle, 2.0*System.Math.PI);
			while (diff > System.Math.PI)
			{
				diff -= 2.0 * System.Math.PI;
			}
			while (diff < -System.Math.PI)
			{
				diff += 2.0 * System.Math.PI;
			}
			angle += diff;
		}
	}
}
