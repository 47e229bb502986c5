/*
 * Base for non-contact joints that connects them to bodies. Attach registers the joint with the
 * engine, fills both nodes, hands each body the opposite node and wakes the bodies. Detach undoes
 * these steps, and _attached makes both calls idempotent. With a non-zero jointOffset, Attach
 * instead clones this component onto a new child placed at the offset, clears the clone's offset
 * and destroys itself, so the clone attaches once it is activated.
 */
using UnityEngine;

namespace Okay.Joints
{
	public abstract class ODENonContact : ODEJoint, IAfterResetScales
	{
		[System.Serializable]
		public struct JointOffset
		{
			public Vector3 position;

			public Vector3 euler;

			public void ClearOffset()
			{
				position = Vector3.zero;
				euler = Vector3.zero;
			}

			public bool HasOffset() => position != Vector3.zero || euler != Vector3.zero;
		}

		public ODENonContact.JointOffset jointOffset;

		protected bool _attached = false;

		protected override void Attach()
		{
			if (_attached)
			{
				return;
			}
			// body1 is required. With no bodies at all, Attach returns silently; with only body0,
			// it warns.
			if (body1 == null)
			{
				if (body0 != null)
				{
					UnityEngine.Debug.LogWarning("Bad attachements, body1 is null !",this);
				}
				return;
			}
			if (jointOffset.HasOffset())
			{
				GameObject jointObject = new GameObject();
				// Kept inactive while the copy is configured, so the copy's startup runs only
				// after the offset pose is applied.
				jointObject.SetActive(false);
				ODENonContact copy = GameObjectMoveComponents.CopyComponent(typeof(ODENonContact), gameObject, jointObject) as ODENonContact;
				copy.jointOffset.ClearOffset();
				jointObject.name = gameObject.GetName("_joint");
				jointObject.transform.parent = transform;
				jointObject.transform.position = transform.position;
				jointObject.transform.rotation = transform.rotation;
				jointObject.transform.SetSiblingIndex(0);
				// The offset is applied in this object's local frame after matching its pose.
				jointObject.transform.localPosition = jointOffset.position;
				jointObject.transform.localEulerAngles = jointOffset.euler;
				Object.Destroy(this);
				jointObject.SetActive(true);
				// Set so that a repeated Attach on this instance returns early.
				_attached = true;
				return;
			}
			ODEEngine.Instance.RegisterJoint(this);
			node0.body = body0;
			node0.bodyIsSet = body0 != null;
			node1.body = body1;
			node1.bodyIsSet = body1 != null;
			if (node0.bodyIsSet)
			{
				body0.Attach(node1);
				body0.SetIsAwake(inIsAwake: true, resetCountDown: true);
			}
			body1.Attach(node0);
			body1.SetIsAwake(inIsAwake: true, resetCountDown: true);
			_attached = true;
		}

		protected override void Detach()
		{
			if (_attached)
			{
				if (ODEEngine.Exists)
				{
					ODEEngine.Instance.UnregisterJoint(this);
				}
				// The body reference is checked as well, because the body may already be
				// destroyed.
				if (node1.bodyIsSet && node1.body != null)
				{
					node1.body.Detach(node0);
					node1.body = null;
					node1.bodyIsSet = false;
				}
				if (node0.bodyIsSet && node0.body != null)
				{
					node0.body.Detach(node1);
					node0.body = null;
					node0.bodyIsSet = false;
				}
				_attached = false;
			}
		}

		[ContextMenu("Okay Reset body0", false, 999990)]
		private void SetBody0()
		{
			// Nearest ODERigidbody on this object or its parents, inactive ones included; Reset
			// runs this when the component is added.
			body0 = transform.GetComponentInParent<ODERigidbody>(includeInactive: true);
		}

		private void Reset()
		{
			SetBody0();
		}

		public override string GetBody0Tooltip() => base.GetBody0Tooltip() + "\nBody0 is automatically set from this joint's parent's rigid body.\n(this joint is child of Body 0 or child of static environment)";

		public override bool IsBody1ReadOnly() => false;

		public virtual void InitAfterResetScales()
		{

		}

		public int GetInitAfterResetScalesOrder()
		{
			return 40;
		}
	}
}
