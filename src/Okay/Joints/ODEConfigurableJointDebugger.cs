/*
 * Edit-mode helper for an ODEConfigurableJoint. Outside play mode, it sets the first child
 * ODERigidbody's local rotation from three inspector angles. It then moves that child by the
 * joint's position error and shows the joint's three measured angles. Reset and the context menu
 * save and restore the child's local pose, and fill the angle fields from it.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Okay.Joints {
    [ExecuteInEditMode]
    [RequireComponent(typeof(ODEConfigurableJoint))]
    public class ODEConfigurableJointDebugger : MonoBehaviour {
        [FormerlySerializedAs("rigidbody")]
        public ODERigidbody _rigidbody = null;
        private const float LOCAL_EPSILON = 0.00001f;

        // ----------stop position and rotation--------------
        [Tooltip("Limit 1")]
        [Range(-179, 179)]
        public float rotationX = 0;
        [Tooltip("Limit 0")]
        [Range(-179, 179)]
        public float rotationY = 0;
        [Range(-89, 89)]
        public float rotationZ = 0;

        [Tooltip("Reset and initialize are needed")]
        [OkayReadOnly]
        public float AngleUp0 = float.NaN;
        [Tooltip("Reset and initialize are needed")]
        [OkayReadOnly]
        public float AngleRight1 = float.NaN;
        [Tooltip("Reset and initialize are needed")]
        [OkayReadOnly]
        public float AngleForward2 = float.NaN;

        public Vector3 rigidBodyPosition;
        public Quaternion rigidBodyRotation;
        public Vector3 positionError;
        public bool initialized;

        /// <summary>
        /// Only direct children are searched, and the first one with an ODERigidbody wins. Returns
        /// null when none is found.
        /// </summary>
        private ODERigidbody getRigidbody() {
            for (int i = 0; i < transform.childCount; ++i) {
                ODERigidbody rigidbody = transform.GetChild(i).GetComponent<ODERigidbody>();
                if (rigidbody) {
                    return rigidbody;
                }
            }
            return null;
        }

        /// <summary>
        /// Saves the child's local pose for ResetRigidbodyPositionAndRotation to restore later, and
        /// converts the rotation into the slider fields.
        /// </summary>
        public void Reset() {
            _rigidbody = getRigidbody();
            if (_rigidbody) {
                rigidBodyPosition = _rigidbody.transform.localPosition.Zero(LOCAL_EPSILON);
                rigidBodyRotation = _rigidbody.transform.localRotation;

                Vector3 euler = _rigidbody.transform.localRotation.eulerAngles;
                // For example, a euler value of 350 becomes -10, then is rounded to two decimals.
                rotationX = roundAngle2(processAngle(euler.x));
                rotationY = roundAngle2(processAngle(euler.y)); // avoid inverse sign in the editor
                rotationZ = roundAngle2(processAngle(euler.z));
            }
        }

        [ContextMenu("Okay Reset Rigidbody Position and Rotation")]
        public void ResetRigidbodyPositionAndRotation() {
            _rigidbody = getRigidbody();
            if (_rigidbody) {
                _rigidbody.transform.localPosition = rigidBodyPosition;
                _rigidbody.transform.localRotation = rigidBodyRotation;

                Vector3 euler = _rigidbody.transform.localRotation.eulerAngles;
                rotationX = roundAngle2(processAngle(euler.x));
                rotationY = roundAngle2(processAngle(euler.y)); // avoid inverse sign in the editor
                rotationZ = roundAngle2(processAngle(euler.z));
            }
        }

        [ContextMenu("Okay Initialize")]
        public void Initialize() {
            ODEConfigurableJoint joint = gameObject.GetComponent<ODEConfigurableJoint>();
            joint.Initialize();
        }

        /// <summary>
        /// For example, 12.3456 → 1234.56 → 1235 → 12.35.
        /// </summary>
        private float roundAngle2(float inAngle) {
            return Mathf.Round(inAngle * 100) / 100f;
        }

        /// <summary>
        /// For example, 540 becomes 180, because the loop stops once the value is no longer above
        /// 180, and -190 becomes 170.
        /// </summary>
        private float processAngle(float inAngle) {
            while (inAngle > 180) {
                inAngle -= 360;
            }
            while (inAngle < -180) {
                inAngle += 360;
            }
            return inAngle;
        }

        /// <summary>
        /// Runs only in the editor when not playing, and overwrites any manual rotation of the
        /// child each frame.
        /// </summary>
        public void Update() {
            if (!Application.isPlaying) {
                if (_rigidbody) {
                    // Rotation is set before the error is read, because A1 depends on body1's
                    // current rotation.
                    _rigidbody.transform.localRotation = Quaternion.Euler(rotationX, rotationY, rotationZ);

                    ODEConfigurableJoint joint = gameObject.GetComponent<ODEConfigurableJoint>();
                    initialized = joint.Initialized;
                    if (initialized) {
                        // Records the error before the correction, so the field shows how far the
                        // body was moved.
                        positionError = joint.PositionError.Zero(LOCAL_EPSILON);
                        _rigidbody.transform.position -= joint.PositionError;
                        AngleUp0 = roundAngle2(joint.MeasureAngleAxisUp0());
                        AngleRight1 = roundAngle2(joint.MeasureAngleAxisRight1());
                        AngleForward2 = roundAngle2(joint.MeasureAngleAxisForward2());
                    }
                }
            }
        }
    }
}
