/*
 * Turns one collision point into solver rows: a non-penetration row along the contact normal, then
 * optional friction rows along two tangent directions and rolling-resistance rows about those
 * tangents and the normal. GetInfo1 must run first, because it counts the rows from the surface
 * friction coefficients and stores the count in m_. GetInfo2 checks m_ against the segment it is
 * given and returns early when only the normal row exists. Rows are filled in a fixed order
 * (normal, mu, mu2, rho, rho2, rhoN), skipping any coefficient that is not positive. SetConstraint
 * reuses the lever arms c1 and c2 computed for the normal row.
 */
using System;
using Okay.Colliders;
using OkayMathematics;
using Unity.Mathematics;
using UnityEngine;

namespace Okay.Joints
{
	public class ODEContact : ODEJoint
	{
		/// <summary>
		/// Row count from the last GetInfo1 call: 1 for the normal row plus one per positive
		/// coefficient in murh.
		/// </summary>
		private int m_;
		public ODEContactGeom contactGeom;
		public ODEContactInfo contactInfo;
		public bool reverse;
		/// <summary>
		/// Contact point relative to node1's and node0's body positions, set in GetInfo2 and reused
		/// by SetConstraint for the angular Jacobian terms.
		/// </summary>
		private Vector3 c1;
		private Vector3 c2;
		/// <summary>
		/// Scratch buffers overwritten on every call.
		/// </summary>
		private readonly float[] murh = new float[5];

		private readonly float[] rho = new float[3];

		private readonly Vector3[] axis = new Vector3[3];

		public override void GetInfo1(ref Info1 info)
		{
			int rowCount = 1;
			// When the friction model equals 0, only the normal row is counted, whatever the
			// coefficients are.
			if (contactInfo.surface.friction.model != 0)
			{
				murh[0] = contactInfo.surface.friction.mu;
				murh[1] = contactInfo.surface.friction.mu2;
				murh[2] = contactInfo.surface.friction.rho;
				murh[3] = contactInfo.surface.friction.rho2;
				murh[4] = contactInfo.surface.friction.rhoN;
				for (int i = 0; i < murh.Length; i++)
				{
					// Example: mu=0.5, mu2=0, rho=0.1, rho2=0, rhoN=0 counts 3 rows: the normal
					// row, one friction row and one rolling row.
					if (murh[i] > 0f)
					{
						rowCount++;
					}
				}
			}
			m_ = rowCount;
			info.m = rowCount;
		}

		/// <summary>
		/// Fills one row along direction j1l, with linear terms ±j1l and angular terms c×j1l for
		/// each body, then sets bounds from the friction model. Constant gives ±mu,
		/// PyramidApproximation also gives ±mu and points findex at row 0, and NEW_DepthDependant
		/// scales ±mu by penetration depth. Any other model leaves lo and hi as they were. slip is
		/// added on top of the base cfm.
		/// </summary>
		private unsafe void SetConstraint(Constraint* row, int inLine, float cfm, Vector3 j1l, float mu, float motion, float slip)
		{
			row->line = inLine;
			row->cfm = cfm;
			row->J1l = j1l;
			row->J1a = Vector3.Cross(c1, j1l);
			if (node0.bodyIsSet)
			{
				row->J2l = -j1l;
				row->J2a = -Vector3.Cross(c2, j1l);
			}
			switch (contactInfo.surface.friction.model)
			{
			case ODESurfaceParameters.Friction.Model.Constant:
				row->lo = -mu;
				row->hi = mu;
				break;
			case ODESurfaceParameters.Friction.Model.PyramidApproximation:
				row->lo = -mu;
				row->hi = mu;
				row->findex = 0;
				break;
			case ODESurfaceParameters.Friction.Model.NEW_DepthDependant:
				row->lo = -mu * contactGeom.depth;
				row->hi = mu * contactGeom.depth;
				break;
			}
			row->c = motion;
			row->cfm += slip;
		}
		/// <summary>
		/// J must hold exactly the m_ rows counted by the preceding GetInfo1.
		/// </summary>
		public override unsafe void GetInfo2(ODEArraySegment<Constraint> J,out bool doFeedback)
		{
			doFeedback = feedback != null;
			Debug.Assert(J.Count == m_,this);
			int row = 0;
			J.Array[row].line = 0;
			// reverse negates the stored normal when GetBodies swapped the body pair.
			Vector3 normal = reverse ? -contactGeom.normal : contactGeom.normal;
			c1 = contactGeom.pos - node1.body.transform.position;
			// Cleared so an arm from a previous contact cannot linger; it is only read when node0
			// has a body.
			c2 = default(Vector3);
			J.Array[row].J1l = normal;
			J.Array[row].J1a = Vector3.Cross(c1, normal);
			if (node0.bodyIsSet)
			{
				c2 = contactGeom.pos - node0.body.transform.position;
				J.Array[row].J2l = -normal;
				J.Array[row].J2a = -Vector3.Cross(c2, normal);
			}
			Debug.Assert(contactGeom.depth >= 0f);
			// Negative depth is clamped to zero, so the position term can never pull the bodies
			// together.
			float depth = Mathf.Max(contactGeom.depth, 0f);
			J.Array[row].cfm = contactInfo.surface.penetration.cfm0;
			// Target velocity is erp0 times depth to push out penetration, plus motionN for
			// prescribed surface motion. Example: erp0=0.2, depth=0.01, motionN=0 gives c=0.002.
			J.Array[row].c = contactInfo.surface.penetration.erp0 * depth + contactInfo.surface.motion.motionN;
			if (contactInfo.surface.penetration.doBounce)
			{
				// Relative speed along the normal, J·v summed over both bodies; a negative value
				// means the bodies are approaching.
				float relativeSpeed = Vector3.Dot(J.Array[row].J1l, node1.body.velocities.current.linear) + Vector3.Dot(J.Array[row].J1a, node1.body.velocities.current.angular);
				if (node0.bodyIsSet)
				{
					relativeSpeed += Vector3.Dot(J.Array[row].J2l, node0.body.velocities.current.linear) + Vector3.Dot(J.Array[row].J2a, node0.body.velocities.current.angular);
				}
				relativeSpeed -= contactInfo.surface.motion.motionN;
				// Bounce applies only when bounce_vel is non-negative and the approach speed
				// exceeds it. Example: bounce=0.5, relativeSpeed=-4, motionN=0, bounce_vel=1 gives
				// 4>1, so c becomes max(c, 2).
				if (contactInfo.surface.penetration.bounce_vel >= 0f && -relativeSpeed > contactInfo.surface.penetration.bounce_vel)
				{
					J.Array[row].c = Mathf.Max(J.Array[row].c, -contactInfo.surface.penetration.bounce * relativeSpeed + contactInfo.surface.motion.motionN);
				}
			}
			// The normal row may only push, never pull: its impulse is bounded to [0, +inf).
			J.Array[row].lo = 0f;
			J.Array[row].hi = float.MaxValue;
			row++;
			// An m_ of 1 means friction is disabled or all coefficients are zero.
			if (m_ == 1)
			{
				return;
			}
			Vector3 frictionDir2;
			Vector3 frictionDir1;
			// With a given fdir2, frictionDir1 is perpendicular to both the normal and fdir2, and
			// frictionDir2 is fdir2's component in the contact plane, normalized. Otherwise
			// PlaneSpace supplies the tangent pair.
			if (contactInfo.fdir2 != Vector3.zero)
			{
				frictionDir1 = Vector3.Cross(normal, contactInfo.fdir2).normalized;
				frictionDir2 = Vector3.Cross(frictionDir1, normal).normalized;
			}
			else
			{
				Vector3Extension.PlaneSpace(normal, out frictionDir1, out frictionDir2);
			}
			// Relative angular velocity. Its magnitude scales the slip terms, and its component
			// along each axis scales the rolling bounds.
			Vector3 relativeSpin = node1.body.velocities.current.angular;
			if (node0.bodyIsSet)
			{
				relativeSpin -= node0.body.velocities.current.angular;
			}
			float spinSpeed = relativeSpin.magnitude;
			if (contactInfo.surface.friction.mu > 0f)
			{
				// Slip is spin speed times slip1 and is added to cfm, so the row softens as the
				// bodies spin faster.
				SetConstraint(J.Array + row, 1, contactInfo.surface.penetration.cfm1, frictionDir1, contactInfo.surface.friction.mu, contactInfo.surface.motion.motion1, spinSpeed * contactInfo.surface.motion.slip1);
				row++;
			}
			if (contactInfo.surface.friction.mu2 > 0f)
			{
				SetConstraint(J.Array + row, 2, contactInfo.surface.penetration.cfm2, frictionDir2, contactInfo.surface.friction.mu2, contactInfo.surface.motion.motion2, spinSpeed * contactInfo.surface.motion.slip2);
				row++;
			}
			rho[0] = contactInfo.surface.friction.rho;
			rho[1] = contactInfo.surface.friction.rho2;
			rho[2] = contactInfo.surface.friction.rhoN;
			axis[0] = frictionDir1;
			axis[1] = frictionDir2;
			axis[2] = normal;
			for (int i = 0; i < rho.Length; i++)
			{
				if (rho[i] > 0f)
				{
					float spinAboutAxis = Mathf.Abs(Vector3.Dot(relativeSpin, axis[i]));
					SetConstraint(J.Array + row, 3 + i, contactInfo.surface.penetration.rollCFM, Vector3.zero, rho[i] * spinAboutAxis, 0f, 0f);
					// SetConstraint left J1a at zero (c1 × zero); the axis itself is written
					// instead, so the row acts on rotation only.
					J.Array[row].J1a = axis[i];
					if (node0.bodyIsSet)
					{
						J.Array[row].J2a = -axis[i];
					}
					row++;
				}
			}
		}

		/// <summary>
		/// Overrides the base Start, so contacts never call Attach or capture a relative position.
		/// </summary>
		public override void Start()
		{
		}

		/// <summary>
		/// Returns the contact point directly, because the base class's relative position is never
		/// captured for contacts.
		/// </summary>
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

		/// <summary>
		/// Orders a pair so that body1n is non-null whenever at least one body exists. When only
		/// inBody0 is set, the bodies swap and reverse is true, which GetInfo2 uses to negate the
		/// normal.
		/// </summary>
		public static (ODERigidbody body0n, ODERigidbody body1n, bool reverse) GetBodies(ODERigidbody inBody0, ODERigidbody inBody1)
		{
			if (inBody0 || inBody1)
			{
				if (!inBody1)
				{
					return (body0n: inBody1, body1n: inBody0, reverse: true);
				}
				return (body0n: inBody0, body1n: inBody1, reverse: false);
			}
			return (body0n: null, body1n: null, reverse: false);
		}

		/// <summary>
		/// Fills both nodes and hands each body the node of the opposite end, skipping body0 when
		/// it is absent. body1 must already be set.
		/// </summary>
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
			body1.AttachContact(node0);
		}

		protected override void Attach()
		{
			// Contacts connect through AttachContact; the empty OnEnable and OnDisable overrides
			// also keep the base lifecycle from reaching here.
			Debug.Assert(condition: false, "impossible", this);
		}

		protected override void Detach()
		{
			Debug.Assert(condition: false, "impossible", this);
		}
	}
}
