/*
 * Ties a mass component to its sibling ODECollider. When computing from colliders, enabling
 * registers the collider with ODEEngine before the base registers this component, and disabling
 * unregisters the collider before the base unregisters the component. InitAfterResetScales, also
 * reachable from the context menu, passes this component to the collider's SetMass. It does
 * nothing when the mass is given directly. The user guide text explains the component's purpose to
 * the person editing it.
 */
using UnityEngine;

namespace Okay
{
// Should be used only by ODERigidbody.cs
[HelpURL("https://docs.physics-tools.example/documentation/")]
public class MassBehaviourODE : MassBehaviourBase, IHasUserGuideText
{
    string IHasUserGuideText.GetUserGuideText()
    {
        return
            "This behaviour is used to compute the mass and moment of inertia of a <b>ODE Rigidbody</b>, " +
            "according to the <b>ODE Collider</b> shapes attached.\n" +
            "Value can be final mass or density.\n" +
            "There should be one <b>ODE Mass</b> behaviour per <b>ODE Collider</b> shape to be considered for the final mass and moment of inertia of a <b>ODE Rigidbody</b>.\n" +
            "The inertia tensor <b>I</b> describes how the body's mass is distributed around the center of mass.";
    }

    /// <summary>
    /// Looked up on every access rather than cached, so each call sees whatever ODECollider is
    /// currently on the object.
    /// </summary>
    private Okay.Colliders.ODECollider Collider { get { return gameObject.GetComponent<Okay.Colliders.ODECollider>(); } }

    public override void OnEnable()
    {
        if (computeMassFromCollider)
        {
            Debug.Assert(ODEEngine.Exists);
            Debug.Assert(Collider, this);
            ODEEngine.Instance.RegisterCollider(Collider);
        }

        // Runs after the collider registration, so the collider is known to the engine before this
        // component registers itself.
        base.OnEnable();
    }

    public override void OnDisable()
    {
        if (computeMassFromCollider)
        {
            if (ODEEngine.Exists)
            {
                Debug.Assert(Collider, this);
                ODEEngine.Instance.UnregisterCollider(Collider);
            }
        }

        base.OnDisable();
    }

    [ContextMenu("Compute !")]
    public override void InitAfterResetScales()
    {
        if (computeMassFromCollider)
        {
            Debug.Assert(Collider, this);

            Collider.SetMass(this);
        }
    }
}
}
