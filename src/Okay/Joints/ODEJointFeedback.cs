/*
 * Watches the joint on the same object. Each step, Reset0 records the joint's world position, and
 * Compute passes the solved rows and breakJointWhenClamped to state. state returns a break reason
 * index, or a negative value for none. A non-negative result disables the joint, which runs its
 * OnDisable.
 */
using UnityEngine;

namespace Okay.Joints
{
	[RequireComponent(typeof(ODEJoint))]
	public class ODEJointFeedback : MonoBehaviour, IJointFeedback
	{
		[Tooltip("Should the joint break when the force or torque applied by it on on bodies reaches maximum force or maximum torque ?")]
		public bool breakJointWhenClamped;

		private ODEJoint joint;

		public IJointFeedback.State state = new IJointFeedback.State(true);

		protected void Awake()
		{
			joint = gameObject.GetComponent<ODEJoint>();
		}

		int IJointFeedback.index { get; set; }


		void IJointFeedback.Reset0()
		{
			state.Reset0(joint.GetWorldPosition());
		}

		public void Compute(ODEArraySegment<ODEJoint.Constraint> J)
		{
			int breakReason = state.Compute(J, joint.GetWorldPosition(), breakJointWhenClamped);
			if (breakReason >= 0)
			{
				Break((IJointFeedback.BreakReason)breakReason);
			}
		}

		IJointFeedback.State IJointFeedback.GetState() => state;

		ODEJoint IJointFeedback.GetJoint() => joint;

		private void Break(IJointFeedback.BreakReason reason)
		{
			OkayLogger.LogVerbose(OkayLogger.LogType.Default, $"ODEJointFeedback, Joint breaks because of {reason}.",this);
			joint.enabled = false;
		}
	}
}
