/*
 * Asset holding one set of six motor settings. ODEConfigurableJoint.SetJointType copies these
 * settings into a joint when it finds the asset under Resources at "Joints/" plus a JointType
 * name. It shows the joint's user-guide text and image.
 */
using UnityEngine;

namespace Okay.Joints {

    [CreateAssetMenu]
    public class ODEConfigurablePreset : ScriptableObject, IHasUserGuideText, IHasUserGuideImage {

        public string GetUserGuideText() {
            return ODEConfigurableJoint.ODEConfigurableJointUserGuideText;
        }

        public string GetUserGuideImage() {
            return "ODEConfigurableJoint";
        }

        // ----------ODELinearMotor properties ------------
        [JointLinearMotor("limit+motor info for local axis X")]
        public ODELinearMotor posX = new ODELinearMotor(0);
        [JointLinearMotor("limit+motor info for local axis Y")]
        public ODELinearMotor posY = new ODELinearMotor(1);
        [JointLinearMotor("limit+motor info for local axis Z")]
        public ODELinearMotor posZ = new ODELinearMotor(2);

        // ------ODERotationalMotor properties ------------
        [JointRotationalMotor("limit+motor info for axis 0 (Up Y)")]
        public ODERotationalMotor limot0 = new ODERotationalMotor(3);
        [JointRotationalMotor("limit+motor info for axis 1 (Right X)")]
        public ODERotationalMotor limot1 = new ODERotationalMotor(4);
        [JointRotationalMotor("limit+motor info for axis 2, perpendicular to axes 0 and 1")]
        public ODERotationalMotor limot2 = new ODERotationalMotor(5);
    }
}
