/*
 * Sizes the required CapsuleCollider from a length and a diameter, resets local scale to one, then
 * calls UpdateSkinnedMeshRenderer on the collider.
 */
using UnityEngine;

namespace Okay
{
[RequireComponent(typeof(CapsuleCollider))]
public class CapsulePhysX : CapsuleBase
{
	public override void SetLengthAndDiameter(float length, float diameter)
	{
		CapsuleCollider c = gameObject.GetComponent<CapsuleCollider>();
		c.radius = diameter * 0.5f;
		// Collider height spans both end caps, so length 2 with diameter 1 gives height 3.
		c.height = length + diameter;

        // Keep local scale
        gameObject.transform.localScale = Vector3.one;

        // Update skinned mesh renderers
        c.UpdateSkinnedMeshRenderer();
	}
}
}
