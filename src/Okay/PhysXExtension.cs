using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Helpers for the PhysX side of the demos (Unity's ConfigurableJoint and CapsuleCollider).
    /// </summary>
    public static class PhysXExtension
    {
        /// <summary>World position of the joint's anchor on the connected body.</summary>
        public static Vector3 GetDistantAnchor(this ConfigurableJoint joint) =>
            joint.connectedBody ? joint.connectedBody.transform.TransformPoint(joint.connectedAnchor) : joint.connectedAnchor;

        public static void SetTargetVelocityX(this ConfigurableJoint joint, float velocity) =>
            joint.targetAngularVelocity = new Vector3(velocity, 0, 0);

        public static void SetTorqueX(this ConfigurableJoint joint, float torque)
        {
            var drive = joint.angularXDrive;
            drive.maximumForce = torque;
            joint.angularXDrive = drive;
        }

        public static void SetAngleX(this ConfigurableJoint joint, float angleDeg) =>
            joint.targetRotation = Quaternion.Euler(angleDeg, 0, 0);

        /// <summary>Puts the two bones of the capsule's skinned meshes at the centres of its caps.</summary>
        public static void UpdateSkinnedMeshRenderer(this CapsuleCollider c)
        {
            var axis = c.direction == 0 ? Vector3.right : c.direction == 1 ? Vector3.up : Vector3.forward;
            var half = Mathf.Max(0, c.height * 0.5f - c.radius) * axis;
            foreach (var smr in c.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (smr.bones == null || smr.bones.Length < 2)
                    continue;
                smr.bones[0].localPosition = c.center + half;
                smr.bones[1].localPosition = c.center - half;
            }
        }
    }
}
