/*
 * Base class for joints. It holds the two body slots, the nodes linking bodies to the joint,
 * optional feedback, and the Constraint row record. Subclasses report a row count in GetInfo1,
 * fill that many rows in GetInfo2, and connect to or disconnect from bodies in Attach and Detach,
 * which Start, OnEnable and OnDisable call. node0 may have no body, meaning the static world; the
 * Node0_ helpers and WAxis properties then fall back to world-space values. FixedStepBegin clears
 * the processed flag and resets feedback at the start of each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Okay.Joints
{
	[HelpURL("https://physics-docs.example/documentation/")]
	public abstract class ODEJoint : MonoBehaviour, IHasUserGuideText
	{
		[Serializable]
		public class JointNode
		{
			public ODEJoint joint;

			public ODERigidbody body;

			/// <summary>
			/// Must equal body != null; Verify asserts this in DEBUG builds.
			/// </summary>
			public bool bodyIsSet;

			[Conditional("DEBUG")]
			public void Verify()
			{
				UnityEngine.Debug.Assert(bodyIsSet == (body != null));
			}
		}

		/// <summary>
		/// One solver row: the Jacobian for body 1 (J1l linear, J1a angular) and body 2 (J2l, J2a),
		/// target velocity c, softness cfm and bounds lo..hi. The GetInfo2 methods here write only
		/// these fields plus findex and line.
		/// </summary>
		public struct Constraint
		{
			public Vector3 J1l;

			public Vector3 J1a;

			public Vector3 J2l;

			public Vector3 J2a;

			public float c;

			public float cfm;

			public float lo;

			public float hi;

			public int findex;

			public float rhs;

			public float lambda;

			public int b1;

			public int b2;

			internal Constraint0 copy;

			internal float copyHi;

			internal Constraint0 iMJ;

			public float Ad;

			public int order;

			public int differentialId;

			public bool clamped;

			/// <summary>
			/// Set on rows bounded by the joint's maximumForce or maximumTorque, the only rows that may break it.
			/// </summary>
			public bool boundedByJointMaximum;

			public float unclampedLambda;

			/// <summary>
			/// Kind of row within its joint; ODEContact uses 0 for normal, 1–2 for friction and 3–5
			/// for rolling.
			/// </summary>
			public int line;

			/// <summary>
			/// A negative differentialId means the row is not tied to a differential.
			/// </summary>
			public bool HasDifferential => differentialId >= 0;

			public ODEDifferential Differential
			{
				get
				{
					if (HasDifferential)
					{
						return ODEDifferential.s_instances[differentialId];
					}
					return null;
				}
			}

			/// <summary>
			/// Reading blends the differential's average with this row's own rhs, weighted by
			/// friction: 1 gives the row's own value, 0 gives the average. Example: average 4, rhs
			/// 2, friction 0.25 gives 3.5. Setting stores the value and also feeds it to the
			/// differential.
			/// </summary>
			public float RHS
			{
				get
				{
					if (HasDifferential)
					{
						ODEDifferential differential = Differential;
						return differential.AverageRHS * (1f - differential.friction) + rhs * differential.friction;
					}
					return rhs;
				}
				set
				{
					rhs = value;
					if (HasDifferential)
					{
						Differential.AddRHS(value);
					}
				}
			}
		}

		public struct Constraint0
		{
			public Vector3 J1l;

			public Vector3 J1a;

			public Vector3 J2l;

			public Vector3 J2a;
		}

		public struct Info1
		{
			/// <summary>
			/// Number of rows the joint needs this step.
			/// </summary>
			public int m;

			public int ofs;
		}

		[Body0]
		public ODERigidbody body0;

		[Body1]
		public ODERigidbody body1;

		[HideInInspector]
		public JointNode node0 = new ODEJoint.JointNode();

		[HideInInspector]
		public JointNode node1 = new ODEJoint.JointNode();

		[HideInInspector]
		public IJointFeedback feedback;

		/// <summary>
		/// Cleared at the start of each step by FixedStepBegin.
		/// </summary>
		internal bool processed = false;

		private Vector3 _relativePosition;

		public abstract void GetInfo1(ref Info1 info);

		public abstract void GetInfo2(ODEArraySegment<Constraint> J,out bool doFeedback);

		protected abstract void Attach();

		protected abstract void Detach();

		public virtual string GetUserGuideText() => "<b>Joint:</b> it is a relationship that is enforced between two bodies (or one body and the static environment)\nso that they can only have certain positions and rotations relative to each other.\nThis relationship is called a constraint – the words joint and constraint are often used interchangeably.";

		public bool IsBody0ReadOnly() => true;

		public virtual string GetBody0Tooltip() => "Body 0 can be null (joint attached to static environment).";

		public virtual bool IsBody1ReadOnly() => true;

		public string GetBody1Tooltip() => "Body 1 cannot be null";

		public virtual void Start()
		{
			Attach();
			if (body0 != null)
			{
				// Captured once, so GetWorldPosition follows body0 as it moves after Start.
				_relativePosition = body0.transform.InverseTransformPoint(transform.position);
			}
		}

		public virtual Vector3 GetWorldPosition()
		{
			if (body0 != null)
			{
				return body0.transform.TransformPoint(_relativePosition);
			}
			return transform.position;
		}

		protected virtual void Awake()
		{
			node1.joint = this;
			node0.joint = this;
			// Null when no active feedback behaviour is present; GetInfo2 implementations derive
			// doFeedback from this.
			feedback = gameObject.GetActiveBehaviourWithInterface<IJointFeedback>() as IJointFeedback;
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnEnable()
		{
			Attach();
		}

		protected virtual void OnDisable()
		{
			Detach();
		}

		[Conditional("DEBUG")]
		public void Verify()
		{
			node0.Verify();
			node1.Verify();
		}

		public virtual IEnumerable<ODEDifferential> GetAllDifferentials()
		{
			return Array.Empty<ODEDifferential>();
		}

		public IEnumerable<ODERigidbody> GetAllBodies()
		{
			if (body0) yield return body0;
			if (body1) yield return body1;
		}
		
		public void FixedStepBegin()
		{
			processed = false;
			feedback?.Reset0();
		}

		protected Vector3 Node0_Position
		{
			get
			{
				if (node0.bodyIsSet)
				{
					return node0.body.transform.position;
				}
				return Vector3.zero;
			}
		}

		protected Quaternion Node0_Rotation
		{
			get
			{
				if (node0.bodyIsSet)
				{
					return node0.body.transform.rotation;
				}
				return Quaternion.identity;
			}
		}

		protected Vector3 Node0_TransformDirection(Vector3 direction)
		{
			if (node0.bodyIsSet)
			{
				return node0.body.transform.TransformDirection(direction);
			}
			return direction;
		}

		protected Vector3 Node0_InverseTransformDirection(Vector3 direction)
		{
			if (node0.bodyIsSet)
			{
				return node0.body.transform.InverseTransformDirection(direction);
			}
			return direction;
		}

		protected Vector3 Node0_InverseTransformPoint(Vector3 point)
		{
			if (node0.bodyIsSet)
			{
				return node0.body.transform.InverseTransformPoint(point);
			}
			return point;
		}

		/// <summary>
		/// Reads body0 rather than node0, so it works before the nodes are filled.
		/// </summary>
		protected Vector3 Node0_InverseTransformPointEditorMode(Vector3 point)
		{
			if (body0 != null)
			{
				return body0.transform.InverseTransformPoint(point);
			}
			return point;
		}

		/// <summary>
		/// With no node0 body, the axes come from the world-space overload.
		/// </summary>
		protected Vector3 WAxisX
		{
			get
			{
				if (node0.bodyIsSet)
				{
					return node0.body.transform.GetAxis(Axis.X);
				}
				return TransformExtension.GetAxis(Axis.X);
			}
		}

		protected Vector3 WAxisY
		{
			get
			{
				if (node0.bodyIsSet)
				{
					return node0.body.transform.GetAxis(Axis.Y);
				}
				return TransformExtension.GetAxis(Axis.Y);
			}
		}

		protected Vector3 WAxisZ
		{
			get
			{
				if (node0.bodyIsSet)
				{
					return node0.body.transform.GetAxis(Axis.Z);
				}
				return TransformExtension.GetAxis(Axis.Z);
			}
		}
	}
}
