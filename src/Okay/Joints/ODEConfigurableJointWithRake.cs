/*
 * Shifts body1's anchor back along AxisForward2 by rake world units, and leaves node0's anchor
 * unchanged.
 */
using UnityEngine;

namespace Okay.Joints {

    public class ODEConfigurableJointWithRake : ODEConfigurableJoint {

        public float rake;

        protected override Vector3 A0 {
            get { return base.A0; }
        }

        protected override Vector3 A1 {
            get { return base.A1 - AxisForward2 * rake; }
        }
    }
}
