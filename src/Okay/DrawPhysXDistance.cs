/*
 * Gives a distance line its two endpoints, also in edit mode: the joint object's world position
 * and the joint's far anchor. The ConfigurableJoint is cached in Awake after the base setup.
 */
using UnityEngine;

namespace Okay
{
[ExecuteInEditMode]
[RequireComponent(typeof(ConfigurableJoint))]
[RequireComponent(typeof(LineRenderer))]
public class DrawPhysXDistance : DrawBaseDistance
{
	private ConfigurableJoint _configurableJoint;

	protected override Vector3 Pos0
	{
		get {return _configurableJoint.transform.position;}
	}
	
	protected override Vector3 Pos1
	{
		get {return _configurableJoint.GetDistantAnchor();}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		_configurableJoint = gameObject.GetComponent<ConfigurableJoint>();
		Debug.Assert(_configurableJoint);
	}
}
}
