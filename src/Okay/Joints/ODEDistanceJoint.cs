/*
 * Keeps the distance between this object's position and endPoint1 within the posZ limit. It aims
 * the transform's forward axis along the segment and requests as many rows as posZ.testLimit
 * reports. GetInfo1 stores the current length in _len01 and must come before GetInfo2, which adds
 * the limit row only when that length is positive.
 */
using UnityEngine;

namespace Okay.Joints
{
	public class ODEDistanceJoint : ODEConfigurableJoint
	{
		public Transform endPoint1;

		private float _len01 = 0f;

		public Vector3 WorldPos0 => transform.position;

		public Vector3 WorldPos1 => endPoint1 ? endPoint1.position : Vector3.zero;

		public override void GetInfo1(ref Info1 info)
		{
			Debug.Assert(_attached, this);
			Debug.Assert(enabled,this);
			Vector3 a = WorldPos1 - WorldPos0;
			_len01 = a.magnitude;
			info.m = 0;
			// A zero length gives no direction, so no rows are requested.
			if (_len01 > 0f)
			{
				transform.forward = a / _len01;
				info.m += posZ.testLimit(_len01);
			}
		}

		public override void GetInfo2(ODEArraySegment<Constraint> J, out bool doFeedback)
		{
			doFeedback = feedback != null;
			if (_len01 > 0f)
			{
				posZ.addLimot(this, J, 0, transform.forward, A0, A1, maximumForce);
			}
		}

		public override void InitAfterResetScales()
		{
			_anchor0 = Node0_InverseTransformPoint(transform.position);
			_anchor1 = body1.transform.InverseTransformPoint(endPoint1.position);
		}
	}
}
