using System;
using Okay.Colliders;
using OkayMathematics;
using Unity.Mathematics;
using UnityEngine;

namespace Okay.Joints
{
	/// <summary>
	/// Contact joint built per contact: row 0 is the non-penetration row, then one friction row per
	/// positive mu/mu2 and one rolling-resistance row per positive rho, rho2 or rhoN.
	/// </summary>
	public class ODEContact : ODEJoint
	{
		private int m_;
		public ODEContactGeom contactGeom;
		public ODEContactInfo contactInfo;
		public bool reverse;
		private Vector3 c1;
		private Vector3 c2;
		private readonly float[] murh = new float[5];

		private readonly float[] rho = new float[3];

		private readonly Vector3[] axis = new Vector3[3];

		public override void GetInfo1(ref Info1 info)
		{
			// Row count; only the normal row when friction model is 0, so GetInfo2 must fill
			// exactly this many rows in the same order.
			int num = 1;
			if (contactInfo.surface.friction.model != 0)
			{
				murh[0] = contactInfo.surface.friction.mu;
				murh[1] = contactInfo.surface.friction.mu2;
				murh[2] = contactInfo.surface.friction.rho;
				murh[3] = contactInfo.surface.friction.rho2;
				murh[4] = contactInfo.surface.friction.rhoN;
				for (int i = 0; i < 5; i++)
				{
					if (murh[i] > 0f)
					{
						num++;
					}
				}
			}
			// Cached so GetInfo2 can assert the segment size and stop after the normal row when it
			// is 1.
			m_ = num;
			info.m = num;
		}

		/// <summary>
		/// Fills one friction or rolling row using c1/c2 from the current GetInfo2 call, so it must
		/// only be called after those are set.
		/// </summary>
		private unsafe void SetConstraint(Constraint* Constraint, int inLine, float cfm, Vector3 j1l, float mu, float motion, float slip)
		{
			(*Constraint).line = inLine;
			(*Constraint).cfm = cfm;
			(*Constraint).J1l = j1l;
			(*Constraint).J1a = Vector3.Cross(c1, j1l);
			if (node0.bodyIsSet)
			{
				(*Constraint).J2l = -j1l;
				(*Constraint).J2a = -Vector3.Cross(c2, j1l);
			}
			switch (contactInfo.surface.friction.model)
			{
			case ODESurfaceParameters.Friction.Model.Constant:
				(*Constraint).lo = 0f - mu;
				(*Constraint).hi = mu;
				break;
			case ODESurfaceParameters.Friction.Model.PyramidApproximation:
				(*Constraint).lo = 0f - mu;
				(*Constraint).hi = mu;
				(*Constraint).findex = 0;
				break;
			case ODESurfaceParameters.Friction.Model.NEW_DepthDependant:
				(*Constraint).lo = (0f - mu) * contactGeom.depth;
				(*Constraint).hi = mu * contactGeom.depth;
				break;
			}
			(*Constraint).c = motion;
			(*Constraint).cfm += slip;
		}
		public override unsafe void GetInfo2(ODEArraySegment<Constraint> J,out bool doFeedback)
		{
			doFeedback = feedback != null;
			Debug.Assert(J.Count == m_,this);
			int num = 0;
			J.Array[num].line = 0;
			// Flipped when GetBodies swapped the bodies, so the normal keeps pointing at body 1.
			Vector3 vector = (reverse ? (-contactGeom.normal) : contactGeom.normal);
			c1 = contactGeom.pos - node1.body.transform.position;
			// Stays zero without body 0, since only body 1 gets Jacobian terms then.
			c2 = default(Vector3);
			J.Array[num].J1l = vector;
			J.Array[num].J1a = Vector3.Cross(c1, vector);
			if (node0.bodyIsSet)
			{
				c2 = contactGeom.pos - node0.body.transform.position;
				J.Array[num].J2l = -vector;
				J.Array[num].J2a = -Vector3.Cross(c2, vector);
			}
			Debug.Assert((double)contactGeom.depth >= 0.0);
			// Clamped so a negative depth never pushes the bodies together.
			float b = Mathf.Max(contactGeom.depth, 0f);
			J.Array[num].cfm = contactInfo.surface.penetration.cfm0;
			J.Array[num].c = contactInfo.surface.penetration.erp0 * b + contactInfo.surface.motion.motionN;
			if (contactInfo.surface.penetration.doBounce)
			{
				float num2 = Vector3.Dot(J.Array[num].J1l, node1.body.velocities.current.linear) + Vector3.Dot(J.Array[num].J1a, node1.body.velocities.current.angular);
				if (node0.bodyIsSet)
				{
					num2 += Vector3.Dot(J.Array[num].J2l, node0.body.velocities.current.linear) + Vector3.Dot(J.Array[num].J2a, node0.body.velocities.current.angular);
				}
				// Relative normal speed with surface motion removed; negative means approaching.
				num2 -= contactInfo.surface.motion.motionN;
				// Bounce only when approaching faster than bounce_vel, e.g. bounce 0.5, speed -4,
				// bounce_vel 1 gives c at least 2 plus motionN.
				if (contactInfo.surface.penetration.bounce_vel >= 0f && 0f - num2 > contactInfo.surface.penetration.bounce_vel)
				{
					J.Array[num].c = Mathf.Max(J.Array[num].c, (0f - contactInfo.surface.penetration.bounce) * num2 + contactInfo.surface.motion.motionN);
				}
			}
			J.Array[num].lo = 0f;
			// Normal row can only push, never pull.
			J.Array[num].hi = float.MaxValue;
			num++;
			if (m_ == 1)
			{
				return;
			}
			Vector3 vector4 = default(Vector3);
			Vector3 vector6;
			// A given fdir2 fixes the friction directions; otherwise any orthonormal pair around
			// the normal is used.
			if (contactInfo.fdir2 != Vector3.zero)
			{
				vector6 = Vector3.Cross(vector, contactInfo.fdir2).normalized;
				vector4 = Vector3.Cross(vector6, vector).normalized;
			}
			else
			{
				Vector3Extension.PlaneSpace(vector, out vector6, out vector4);
			}
			Vector3 vector7 = node1.body.velocities.current.angular;
			if (node0.bodyIsSet)
			{
				vector7 -= node0.body.velocities.current.angular;
			}
			// Relative spin magnitude scales slip for both friction rows.
			float magnitude = vector7.magnitude;
			if (contactInfo.surface.friction.mu > 0f)
			{
				SetConstraint(J.Array + num, 1, contactInfo.surface.penetration.cfm1, vector6, contactInfo.surface.friction.mu, contactInfo.surface.motion.motion1, magnitude * contactInfo.surface.motion.slip1);
				num++;
			}
			if (contactInfo.surface.friction.mu2 > 0f)
			{
				SetConstraint(J.Array + num, 2, contactInfo.surface.penetration.cfm2, vector4, contactInfo.surface.friction.mu2, contactInfo.surface.motion.motion2, magnitude * contactInfo.surface.motion.slip2);
				num++;
			}
			rho[0] = contactInfo.surface.friction.rho;
			rho[1] = contactInfo.surface.friction.rho2;
			rho[2] = contactInfo.surface.friction.rhoN;
			axis[0] = vector6;
			axis[1] = vector4;
			axis[2] = vector;
			// Axis order matches rho, rho2, rhoN so each coefficient resists spin about its own
			// axis.
			for (int i = 0; i < 3; i++)
			{
				if (rho[i] > 0f)
				{
					float num3 = Mathf.Abs(Vector3.Dot(vector7, axis[i]));
					// Zero linear Jacobian so only angular terms remain; bound is rho times spin
					// about the axis.
					SetConstraint(J.Array + num, 3 + i, contactInfo.surface.penetration.rollCFM, Vector3.zero, rho[i] * num3, 0f, 0f);
					J.Array[num].J1a = axis[i];
					if (node0.bodyIsSet)
					{
						J.Array[num].J2a = -axis[i];
					}
					num++;
				}
			}
		}

		public override void Start()
		{
		}

		public override Vector3 GetWorldPosition()
		{
			return contactGeom.pos;
		}

		protected override void OnEnable()
		{
		}

		protected override void OnDisable()
		{
		}

		public static (ODERigidbody body0n, ODERigidbody body1n, bool reverse) GetBodies(ODERigidbody inBody0, ODERigidbody inBody1)
		{
			// When only body 0 exists the bodies swap so body 1 is always set and reverse marks
			// the flipped normal.
			if ((bool)inBody0 || (bool)inBody1)
			{
				if (!inBody1)
				{
					return (body0n: inBody1, body1n: inBody0, reverse: true);
				}
				return (body0n: inBody0, body1n: inBody1, reverse: false);
			}
			return (body0n: null, body1n: null, reverse: false);
		}

		public void AttachContact()
		{
			node0.body = body0;
			node0.bodyIsSet = body0 != null;
			node1.body = body1;
			node1.bodyIsSet = body1 != null;
			if (node0.bodyIsSet)
			{
				body0.AttachContact(node1);
			}
			// Body 1 must be non-null here; GetBodies guarantees it.
			body1.AttachContact(node0);
		}

		protected override void Attach()
		{
			// Contacts attach through AttachContact only.
			Debug.Assert(condition: false, "impossible", this);
		}

		protected override void Detach()
		{
			Debug.Assert(condition: false, "impossible", this);
		}
	}
}
