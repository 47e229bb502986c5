/*
 * Builds a chain of balls from a prefab at start. Depending on physX, the balls are ODE bodies
 * joined by ball joints or Unity rigidbodies joined by configurable joints. The balls are placed
 * along a diagonal and each is joined to the next. The last ball gets a MoveChain whose forces are
 * scaled by the ball mass.
 */
using UnityEngine;
using Okay.Joints;

namespace Okay.Demos
{
    public class ConstructChain : MonoBehaviour
    {
        [Tooltip("Number of balls")]
        public int numSpheres = 10;
        [Tooltip("Distance between balls (3 axes)")]
        public float side = 0.2f;
        [Tooltip("Mass of each ball")]
        public float ballMass = 5;
        /// <summary>
        /// The default equals side times the square root of 3, the distance between neighbouring
        /// centres: 0.2 × 1.732 ≈ 0.3464.
        /// </summary>
        [Tooltip("Diameter of each ball")]
        public float ballDiameter = 0.3464f;
        public GameObject spherePrefab;
        public bool physX;

        void Start()
        {
            if (!physX)
            {
                ODERigidbody[] rigidbodies = new ODERigidbody[numSpheres];
                ODEMass mass = new ODEMass();
                // The mass is computed once, for a box with edges of length side and total mass
                // ballMass, and assigned to each ball.
                mass.SetBoxTotal(ballMass, new Vector3(side, side, side));
                for (int i = 0; i < numSpheres; i++)
                {
                    GameObject child = Instantiate(spherePrefab, transform);
                    child.name = string.Format("Demo_Chain {0}", i);
                    ODERigidbody body = child.GetComponent<ODERigidbody>();
                    body.Mass = mass;
                    body.rbAtCog.massFromAttachedMassBehaviours = false;
                    child.transform.localScale = new Vector3(ballDiameter, ballDiameter, ballDiameter);
                    // Each ball steps side along all three axes and is raised 0.4, e.g. ball 2
                    // with side 0.2 sits at (0.4, 0.8, 0.4).
                    float position = i * side;
                    child.transform.localPosition = new Vector3(position, position + 0.4f, position);
                    rigidbodies[i] = body;
                }
                // numSpheres - 1 joints are made. Each joint sits on ball i and links it to ball i
                // + 1.
                for (int i = 0; i < numSpheres - 1; i++)
                {
                    // The joint point is offset from ball i by half the spacing step on each axis,
                    // e.g. 0.1 for side 0.2.
                    float offset = 0.5f * side;
                    ODEConfigurableJoint joint = rigidbodies[i].gameObject.AddComponent<ODEConfigurableJoint>();
                    joint.SetJointType(ODEConfigurableJoint.JointType.Ball);
                    joint.jointOffset.position = new Vector3(offset, offset, offset);
                    joint.body0 = rigidbodies[i];
                    joint.body1 = rigidbodies[i + 1];
                }
                MoveChain move = rigidbodies[numSpheres - 1].gameObject.AddComponent<MoveChain>();
                // The force limits are multiplied by the ball mass, so a mass of 5 makes them five
                // times their defaults.
                move.baseForce *= ballMass;
                move.maxForce *= ballMass;
            }
            else
            {
                Rigidbody[] rigidbodies = new Rigidbody[numSpheres];
                for (int i = 0; i < numSpheres; i++)
                {
                    GameObject child = Instantiate(spherePrefab, transform);
                    child.name = string.Format("Demo_Chain {0}", i);
                    var physXBody = child.GetComponent<Rigidbody>();
                    var physXMassBehaviour = child.GetComponent<MassBehaviourPhysX>();
                    // The mass behaviour is set to use value as the final mass, so each PhysX ball
                    // gets ballMass.
                    physXMassBehaviour.value = ballMass;
                    physXMassBehaviour.computeMode = MassBehaviourBase.ComputeMode.ValueIsFinalMass;
                    child.transform.localScale = new Vector3(ballDiameter, ballDiameter, ballDiameter);
                    float position = i * side;
                    child.transform.localPosition = new Vector3(position, position + 0.4f, position);
                    rigidbodies[i] = physXBody;
                }
                for (int i = 0; i < numSpheres - 1; i++)
                {
                    float offset = 0.5f * side;
                    var configJoint = rigidbodies[i].gameObject.AddComponent<ConfigurableJoint>();
                    configJoint.connectedBody = rigidbodies[i + 1];
                    configJoint.anchor = new Vector3(offset, offset, offset);
                    // Locking all linear motion and freeing all rotation makes this configurable
                    // joint behave like the ODE ball joint.
                    configJoint.xMotion = ConfigurableJointMotion.Locked;
                    configJoint.yMotion = ConfigurableJointMotion.Locked;
                    configJoint.zMotion = ConfigurableJointMotion.Locked;
                    configJoint.angularXMotion = ConfigurableJointMotion.Free;
                    configJoint.angularYMotion = ConfigurableJointMotion.Free;
                    configJoint.angularZMotion = ConfigurableJointMotion.Free;
                }
                MoveChain move = rigidbodies[numSpheres - 1].gameObject.AddComponent<MoveChain>();
                move.baseForce *= ballMass;
                move.maxForce *= ballMass;
            }
        }
    }
}
