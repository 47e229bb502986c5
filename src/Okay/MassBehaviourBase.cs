/*
 * Holds a body's mass settings: either a density or final-mass value used to compute mass from
 * colliders, or an ODEMass given directly. When computing from colliders, the component registers
 * with ODEEngine while enabled and unregisters on disable. Subclasses implement
 * InitAfterResetScales. Mass builds a fresh ODEMass from the stored one and translates it by
 * offsetCOG before returning it.
 */
using UnityEngine;

namespace Okay
{
public abstract class MassBehaviourBase : MonoBehaviour, IAfterResetScales
{
	public enum ComputeMode
	{
		ValueIsDensity,
		ValueIsFinalMass,
	}

    [Tooltip("Center of Gravity in local space")] public Vector3 offsetCOG = Vector3.zero;
    [Tooltip("Compute the mass from attached colliders ?\nRecommended value: true")] public bool computeMassFromCollider = true;

    [RequiresCondition("computeMassFromCollider", true)] public ComputeMode computeMode = ComputeMode.ValueIsDensity;
    [RequiresCondition("computeMassFromCollider", true)] public float value = 1000.0f;

    [RequiresCondition("computeMassFromCollider", false)] public ODEMass mass = new ODEMass();

    private void Awake()
    {
        OnlyOneInstance.Check(this);

        Debug.Assert(value > 0.0f, this);
    }

    public virtual void OnEnable()
    {
        if (computeMassFromCollider)
        {
            Debug.Assert(ODEEngine.Exists);
            ODEEngine.Instance.Register(this);
        }
    }

    public virtual void OnDisable()
    {
        if (computeMassFromCollider)
        {
            // Unlike OnEnable, a missing engine is tolerated here and unregistering is simply
            // skipped.
            if (ODEEngine.Exists)
                ODEEngine.Instance.Unregister(this);
        }
    }


    public ODEMass Mass
    {
        get
        {
            ODEMass copy = new ODEMass();
            copy.Set(this.mass);
            copy.Translate(offsetCOG);
            return copy;
        }
    }

    public abstract void InitAfterResetScales();

    public int GetInitAfterResetScalesOrder() { return 20; }
}
}
