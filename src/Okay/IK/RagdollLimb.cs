/*
 * Turns an animated bone into a physics limb. CreateRigidbodyAndColliderGO instantiates the
 * prefab, sizes and places it from the cached BoxCollider and the rotation offset, normalizes its
 * scale and reparents this bone beneath it. CreateRoot then inserts rootGO above that body, and
 * CreateJoint adds a configurable joint on rootGO bound to the body. Creation runs in that order,
 * since CreateRoot reads the body's parent and CreateJoint needs rootGO.
 * DestroyRigidbodyAndColliderGO expects the body to still sit under rootGO and moves this bone
 * back up, before DestroyRoot removes the root.
 */
using Okay.Colliders;
using Okay.Joints;
using UnityEngine;

namespace Okay.IK
{
    // Ragdoll limb is for creating ragdoll limbs from animated ones.  Has a rotation offset applied to the
    // created rigidbody and collider.
    [RequireComponent(typeof(BoxCollider))]
    [RequireComponent(typeof(ODEResetScale))]
    public class RagdollLimb : MonoBehaviour
    {
        /// <summary>
        /// Applied before this transform's rotation when orienting the created body.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;

        public bool createRigidbody = true;

        [RequiresCondition("createRigidbody",true)]
        public ODEConfigurableJoint.JointType jointType = ODEConfigurableJoint.JointType.HingeX;

        public GameObject rigidbodyAndColliderPrefab;

        [OkayReadOnly]
        public GameObject rootGO;

        [OkayReadOnly]
        public GameObject rigidbodyAndColliderGO;

        // These are just for cached access to the applicable game objects
        [OkayReadOnly]
        ODEConfigurableJoint _configurableJoint;

        public bool LimbCreated => rigidbodyAndColliderGO != null;

        /// <summary>
        /// Resolves to rootGO once it exists, so callers such as SkinUtility reach the object at
        /// the top of the inserted hierarchy.
        /// </summary>
        public Transform Root => rootGO ? rootGO.transform : transform;

        BoxCollider _boxCollider;

        void CreateRigidbodyAndColliderGO()
        {
            rigidbodyAndColliderGO = Instantiate(rigidbodyAndColliderPrefab);
            rigidbodyAndColliderGO.name = gameObject.GetName("_rb");
            // The prefab's collider is reset to unit size below, so the scale alone carries the
            // box dimensions.
            rigidbodyAndColliderGO.transform.localScale = _boxCollider.size;
            rigidbodyAndColliderGO.transform.rotation = rotation * transform.rotation;
            // Parenting briefly to this bone lets localPosition place the body at the collider's
            // center in bone space before it moves up to become a sibling.
            rigidbodyAndColliderGO.transform.parent = transform;
            rigidbodyAndColliderGO.transform.localPosition = _boxCollider.center;
            rigidbodyAndColliderGO.transform.parent = transform.parent;

            if (!createRigidbody)
            {
                // Without a rigidbody the object remains a collider only.
                DestroyImmediate(rigidbodyAndColliderGO.GetComponent<ODERigidbody>());
            }

            // Make the ode collider the same size as the box.
            var boxCollider = rigidbodyAndColliderGO.GetComponent<BoxCollider>();
            if (boxCollider)
            {
                boxCollider.size = Vector3.one;
            }

            var sphereCollider = rigidbodyAndColliderGO.GetComponent<SphereCollider>();
            if (sphereCollider)
            {
                // A radius of 0.5 gives a unit-diameter sphere that matches the scaled box.
                sphereCollider.radius = 0.5f;
            }

            // Resert any odd scales on the rigidbody and collider
            var odeResetScale = rigidbodyAndColliderGO.GetComponent<ODEResetScale>();
            odeResetScale.SaveTransform();
            odeResetScale.ApplyScale();

            var odeCollider = rigidbodyAndColliderGO.GetComponent<ODECollider>();
            odeCollider.Awake(); // Hack for manually calling awake
            // Runs after ApplyScale, so the collider initializes with the normalized scale.
            odeCollider.InitAfterResetScales();

            // The bone now follows the simulated body.
            transform.parent = rigidbodyAndColliderGO.transform;
        }

        void CreateJoint()
        {
            // A joint is added only when a rigidbody exists on rootGO or an ancestor, inactive
            // objects included; body1 is this limb's own body.
            if (createRigidbody && rootGO.GetComponentInParent<ODERigidbody>(true))
            {
                _configurableJoint = rootGO.AddComponent<ODEConfigurableJoint>();
                rootGO.AddComponent<ODEConfigurableJointDebugger>();
                rootGO.AddComponent<ODEResetScale>();
                _configurableJoint.body1 = rigidbodyAndColliderGO.GetComponent<ODERigidbody>();
                _configurableJoint.SetJointType(jointType);
            }
        }

        void DestroyRigidbodyAndColliderGO()
        {
            // Undoes the reparenting from CreateRigidbodyAndColliderGO by handing the bone to the
            // body's parent, rootGO.
            Debug.Assert(rigidbodyAndColliderGO.transform.parent == rootGO.transform);
            transform.parent = rigidbodyAndColliderGO.transform.parent;
            DestroyImmediate(rigidbodyAndColliderGO);
            rigidbodyAndColliderGO = null;
        }

        void CreateRoot()
        {
            rootGO = new GameObject(gameObject.GetName("_root"));
            rootGO.transform.position = transform.position;
            rootGO.transform.rotation = transform.rotation;
            rootGO.transform.parent = rigidbodyAndColliderGO.transform.parent;
            rigidbodyAndColliderGO.transform.parent = rootGO.transform;
        }


        void DestroyRoot()
        {
            transform.parent = rootGO.transform.parent;
            DestroyImmediate(rootGO);
            rootGO = null;
        }
    }
}
