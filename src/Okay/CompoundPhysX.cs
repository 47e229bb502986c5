/*
 * Merges children into the parent's body by removing each child's SumPhysXMassBehaviours and
 * Rigidbody, then restarting any ShowSleepingBase on it.
 */
using UnityEngine;

namespace Okay
{
public class CompoundPhysX : CompoundBase
{
	public override void Init()
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			DestroyImmediate(transform.GetChild(i).GetComponent<SumPhysXMassBehaviours>());
			DestroyImmediate(transform.GetChild(i).GetComponent<Rigidbody>());
			transform.GetChild(i).GetComponent<ShowSleepingBase>()?.Start();
		}
	}
}
}
