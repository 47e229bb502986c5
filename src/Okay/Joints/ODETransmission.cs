/*
 * Couples the two bodies' rotation about the chosen axis through a gear ratio, using one angular
 * row. With c at 0, the row drives body1's spin along the axis toward gearRatio times body0's
 * spin. It is softened by springAndDamping.cfm and its force is limited to ±tmax. The Get helpers
 * compute the same axis speeds from current velocities.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Okay.Joints
{
	public class ODETransmission : ODENonContact, IHasTimeValidation
    {
		public ODESpringAndDamping springAndDamping = ODESpringAndDamping.CreateDefault();

		public Axis axis = Axis.Z;

		public float gearRatio = 1f;

		public float tmax = 1f;

		public override void GetInfo1(ref ODEJoint.Info1 info)
		{
			info.m = 1;
		}

		public override unsafe void GetInfo2(ODEArraySegment<Constraint> J, out bool doFeedback)
		{
			doFeedback = feedback != null;
			J.Array[0].J1a = transform.GetAxis(axis);
			if (node0.bodyIsSet)
			{
				// Without body0, the row simply drives body1's spin along the axis toward zero.
				J.Array[0].J2a = -transform.GetAxis(axis) * gearRatio;
			}
			J.Array[0].cfm = springAndDamping.cfm;
			J.Array[0].c = 0f;
			J.Array[0].lo = -tmax;
			J.Array[0].hi = tmax;
		}

		/// <summary>
		/// Replaces the base Awake and also runs OnTimeValidate at startup.
		/// </summary>
		protected override void Awake()
		{
			feedback = gameObject.GetActiveBehaviourWithInterface<IJointFeedback>() as IJointFeedback;
			node1.joint = this;
			node0.joint = this;
			OnTimeValidate();
		}

		public void OnTimeValidate()
		{
			OkayLogger.LogVerbose(OkayLogger.LogType.OnTimeValidate, "ODETransmission",this);
			springAndDamping.OnTimeValidate(this);
		}

		public float GetBody0RotationalVelocity()
		{
			return Vector3.Dot(transform.GetAxis(axis), body0.velocities.current.angular);
		}

		public float GetBody1RotationalVelocity()
		{
			return Vector3.Dot(transform.GetAxis(axis), body1.velocities.current.angular);
		}

		public float GetBody0TheoreticalRotationalVelocity()
		{
			// Inverts the gear relation w1 = gearRatio·w0. Example: body1 at 10 rad/s with
			// gearRatio 2 gives 5.
			return GetBody1RotationalVelocity() / gearRatio;
		}

		public float GetBody1TheoreticalRotationalVelocity()
		{
			return GetBody0RotationalVelocity() * gearRatio;
		}

		/// <summary>
		/// Zero when body1 spins exactly as the gear ratio demands.
		/// </summary>
		public float GetRelativeVelocities()
		{
			return GetBody1RotationalVelocity() - GetBody1TheoreticalRotationalVelocity();
		}
	}
}
