/*
 * Drives a two-segment limb (upperArm2, forearm2, hand2) so that its end reaches target.
 * ManualStart measures the segment lengths and stores the shoulder-to-target direction and a
 * bend-plane up vector in trunc space. It also poses the IKManager's three helper transforms along
 * the current limb and records each bone's rotation relative to its helper. Every LateUpdate in
 * play mode, or in edit mode when executeInEditMode is set, CalculateIK solves the elbow on those
 * helpers and writes each bone back as helper rotation times the stored offset. ManualStart has to
 * run first, because the lengths and offsets otherwise keep their defaults; limbs sharing one
 * IKManager reuse its helpers as scratch space.
 */
using UnityEngine;

namespace Okay.IK
{
    [ExecuteInEditMode]
    public class IKLimb : MonoBehaviour
    {
        public IKManager ik;
        public bool executeInEditMode = false;
        public Transform trunc;
        public Transform upperArm2;
        public Transform forearm2;
        public Transform hand2;
        public Transform target;

        /// <summary>
        /// Serialized so the captured offsets and trunc-space directions persist with the component
        /// in the scene and inspector.
        /// </summary>
        [System.Serializable]
        public class IKLimbInternal
        {
            public Quaternion upperArmQ;
            public Quaternion forearmQ;
            public Quaternion handQ;
            public Vector3 originalUpperArm2ToTarget_TruncSpace;
            public Vector3 originalUpperArm2Up_TruncSpace;
        }

        public IKLimbInternal p = new IKLimbInternal();

        public float upperArmLength;
        public float forearmLength;
        public float armLength;

        /// <summary>
        /// Subtracted from armLength to cap the reach, so the solved triangle never flattens into a
        /// straight arm; with 0.3 and 0.3 segments the reach stops at 0.55.
        /// </summary>
        public float margin = 0.05f;

        public enum HandRotations
        {
            KeepLocalRotation,
            UseTargetRotation,
        }
        public HandRotations handRotationPolicy = HandRotations.KeepLocalRotation;

        [ContextMenu("Okay Manual Start")]
        public void ManualStart()
        {
            Debug.Assert(upperArm2 != null, this);
            Debug.Assert(forearm2 != null, this);
            Debug.Assert(hand2 != null, this);
            Debug.Assert(ik != null, "ikManager not found", this);

            upperArmLength = Vector3.Distance(upperArm2.position, forearm2.position);
            forearmLength = Vector3.Distance(forearm2.position, hand2.position);
            armLength = upperArmLength + forearmLength;

            var worldSpaceUpperArm2ToTarget = (target.position - upperArm2.position).normalized;
            // Stored in trunc space so that CalculateIK can carry this rest direction along when
            // the trunc moves or turns.
            p.originalUpperArm2ToTarget_TruncSpace = trunc.InverseTransformDirection(worldSpaceUpperArm2ToTarget).normalized;

            var upperArm2ToForearm = (forearm2.position - upperArm2.position).normalized;
            // right is the normal of the plane holding the target and the elbow; crossing again
            // gives an up vector perpendicular to the upper arm within that plane, which later
            // picks the bend side.
            var right = Vector3.Cross(worldSpaceUpperArm2ToTarget, upperArm2ToForearm).normalized;
            var worldSpaceUpperArm2Up = Vector3.Cross(upperArm2ToForearm, right).normalized;

            p.originalUpperArm2Up_TruncSpace = trunc.InverseTransformDirection(worldSpaceUpperArm2Up).normalized;

            var backwards = -worldSpaceUpperArm2Up;
            // Aim each helper down its segment; the helpers' forward axes define the frames that
            // the offsets below are measured against.
            ik.upperArm.position = upperArm2.position;
            ik.upperArm.LookAt(forearm2, backwards);
            ik.forearm.position = forearm2.position;
            ik.forearm.LookAt(hand2, ik.upperArm.forward);
            ik.hand.position = hand2.position;
            // The hand helper takes the forearm's rotation, so handQ holds the hand's turn
            // relative to the forearm direction.
            ik.hand.rotation = ik.forearm.rotation; // hack

            // Each offset is helper inverse times bone, so bone = helper times offset restores the
            // bone's own axis convention when CalculateIK writes it back.
            p.upperArmQ = Quaternion.Inverse(ik.upperArm.rotation) * upperArm2.rotation;
            p.forearmQ = Quaternion.Inverse(ik.forearm.rotation) * forearm2.rotation;
            p.handQ = Quaternion.Inverse(ik.hand.rotation) * hand2.rotation;
        }

        Quaternion _rot;
        /// <summary>
        /// Smoothed elbow height off the shoulder-target line; it is null until the first solve, so
        /// that first frame takes the exact value.
        /// </summary>
        private float? _currentY;

        private void LateUpdate()
        {
            if (executeInEditMode || Application.isPlaying)
            {
                CalculateIK();
            }
        }

        /// <summary>
        /// Units per second that the elbow height may change in play mode.
        /// </summary>
        public float maxSpeedY = 1f;

        /// <summary>
        /// Outside play mode returns the target unchanged; in play mode clamps it to previous plus
        /// or minus maxSpeed times deltaTime, so with maxSpeed 1 and a 0.02 s frame the value moves
        /// at most 0.02.
        /// </summary>
        private float LimitSpeed(float previous, float inTarget, float maxSpeed)
        {
            if (!Application.isPlaying)
            {
                return inTarget;
            }

            return Mathf.Clamp(inTarget, previous - maxSpeed * Time.deltaTime, previous + maxSpeed * Time.deltaTime);
        }

        private void CalculateIK()
        {
            if (ik == null)
            {
                // Falls back to the first IKManager found in the scene when none is assigned.
                ik = ObjectExtension.FindObjectOfType<IKManager>();
            }
            Debug.Assert(ik != null, "ikManager not found", this);

            if (AllSetup && ik.isActiveAndEnabled)
            {
                // The rest direction carried by the trunc's current orientation; _rot below is the
                // swing from it to the live target direction.
                var worldSpaceUpperArm2ToTarget = trunc.TransformDirection(p.originalUpperArm2ToTarget_TruncSpace);
                var worldSpaceUpperArm2ToTargetNew = (target.position - upperArm2.position).normalized;

                // Solves only while the target is within 90 degrees of that rest direction;
                // otherwise the bones keep their last pose.
                if (Vector3.Dot(worldSpaceUpperArm2ToTarget, worldSpaceUpperArm2ToTargetNew) > 0)
                {
                    _rot = Quaternion.FromToRotation(worldSpaceUpperArm2ToTarget, worldSpaceUpperArm2ToTargetNew);

                    ik.upperArm.position = upperArm2.position;
                    var distanceToGo = Vector3.Distance(ik.upperArm.position, target.position);

                    // Max out distanceToGo or you'll get un-real results.
                    var maxDistance = armLength - margin;
                    distanceToGo = Mathf.Min(distanceToGo, maxDistance);

                    // tx is how far along the shoulder-target line the elbow's foot lies, and ty
                    // is its height off that line: for segments 0.3 and 0.3 at distance 0.5, tx =
                    // 0.25 and ty = sqrt(0.0275), about 0.166.
                    var tx = (upperArmLength * upperArmLength - forearmLength * forearmLength + distanceToGo * distanceToGo) /
                             (2 * distanceToGo);
                    var ty = upperArmLength * upperArmLength - tx * tx;

                    // A non-positive ty means no elbow position fits, so this frame is skipped.
                    if (ty > 0f)
                    {
                        ty = Mathf.Sqrt(ty);

                        if (_currentY == null)
                        {
                            _currentY = ty;
                        }
                        else
                        {
                            _currentY = LimitSpeed(_currentY.Value, ty, maxSpeedY);
                        }

                        // Recomputes the along-line distance from the smoothed height so the elbow
                        // stays exactly upperArmLength from the shoulder; a height of 0.166 gives
                        // back 0.25.
                        distanceToGo = upperArmLength * upperArmLength - _currentY.Value * _currentY.Value;
                        if (distanceToGo > 0)
                        {
                            distanceToGo = Mathf.Sqrt(distanceToGo);

                            // The bend side is the captured up vector, negated and carried by the
                            // trunc and _rot; LookAt uses it as the up hint, so ik.upperArm.up
                            // points roughly along it.
                            var backwards =
                                -(_rot * trunc.TransformDirection(p.originalUpperArm2Up_TruncSpace));
                            // Aim at the target first, so that forward and up form the frame in
                            // which the elbow is placed at (distanceToGo, _currentY).
                            ik.upperArm.LookAt(target, backwards);
                            ik.forearm.position = ik.upperArm.position + ik.upperArm.forward * distanceToGo +
                                                  ik.upperArm.up * _currentY.Value;

                            // Re-aim at the elbow, put the forearm helper exactly one upper-arm
                            // length out, then aim the forearm at the target.
                            ik.upperArm.LookAt(ik.forearm.position, backwards);
                            ik.forearm.position = ik.upperArm.position + ik.upperArm.forward * upperArmLength;

                            ik.forearm.LookAt(target, ik.upperArm.forward);
                            ik.hand.position = target.position;
                            ik.hand.rotation = target.rotation;

                            // KeepLocalRotation makes the hand helper match its parent transform's
                            // rotation; UseTargetRotation keeps the target's world rotation set
                            // just above.
                            switch (handRotationPolicy)
                            {
                                case HandRotations.KeepLocalRotation:
                                    ik.hand.localRotation = Quaternion.identity;
                                    break;
                                case HandRotations.UseTargetRotation:
                                    ik.hand.rotation = target.rotation;
                                    break;
                            }

                            // Converts helper rotations back to bone rotations through the offsets
                            // captured in ManualStart.
                            if (upperArm2 != null)
                            {
                                upperArm2.rotation = ik.upperArm.rotation * p.upperArmQ;
                            }

                            if (forearm2 != null)
                            {
                                forearm2.rotation = ik.forearm.rotation * p.forearmQ;
                            }

                            if (hand2 != null)
                            {
                                hand2.rotation = ik.hand.rotation * p.handQ;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Does not cover ik, which CalculateIK checks separately.
        /// </summary>
        public bool AllSetup => target != null && trunc != null && upperArm2 != null &&
                                forearm2 != null && hand2 != null;

        void OnDrawGizmos()
        {
        }
    }
}
