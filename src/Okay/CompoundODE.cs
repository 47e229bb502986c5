/*
 * Folds child objects into one compound body by removing each child's ODERigidbody and restarting
 * its ShowSleepingBase, then rebuilding the parent's colliders.
 */
using UnityEngine;

namespace Okay
{
public class CompoundODE : CompoundBase
{
	public override void Init()
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			DestroyImmediate(transform.GetChild(i).GetComponent<ODERigidbody>());
			transform.GetChild(i).GetComponent<ShowSleepingBase>()?.Start();
		}
		gameObject.GetComponent<ODERigidbody>().SetupColliders();
    }
}
}
