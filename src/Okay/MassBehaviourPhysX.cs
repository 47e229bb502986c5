using UnityEngine;

namespace Okay
{
public class MassBehaviourPhysX : MassBehaviourBase
{
    private Collider Collider { get { return gameObject.GetComponent<Collider>(); } }

    [ContextMenu("Compute !")]
    public override void InitAfterResetScales()
    {
        // Computes the mass according to the shape of the attached collider (box, sphere, capsule, mesh).

        if (!computeMassFromCollider)
            return; // skip if false

        if (computeMode == ComputeMode.ValueIsFinalMass)
        {
            switch (Collider)
            {
                // set the mass properties according to the shape of the collider
                case BoxCollider BC:
                    mass.SetBoxTotal(value, BC.size);
                    break;
                case SphereCollider SC:
                    mass.SetSphereTotal(value, SC.radius);
                    break;
                case CapsuleCollider CC:
                    mass.SetCapsulePhysXTotal(value, CC.radius, CC.height);
                    break;
                case MeshCollider MC:
                    // Approximated by its bounding box
                    mass.SetBoxTotal(value, Collider.bounds.size);
                    break;
                default:
                    Debug.LogError("Unsupported collider", this);
                    break;
            }
        }
        else
        {
            Debug.Assert(computeMode == ComputeMode.ValueIsDensity);

            switch (Collider)
            {
                // set the mass properties according to the shape of the collider
                case BoxCollider BC:
                    mass.SetBox(value, BC.size);
                    break;
                case SphereCollider SC:
                    mass.SetSphere(value, SC.radius);
                    break;
                case CapsuleCollider CC:
                    mass.SetCapsulePhysX(value, CC.radius, CC.height);
                    break;
                case MeshCollider MC:
                    // Approximated by its bounding box
                    mass.SetBox(value, Collider.bounds.size);
                    break;
                default:
                    Debug.LogError("Unsupported collider", this);
                    break;
            }
        }
    }
}
}
