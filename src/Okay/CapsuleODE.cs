/*
 * Maps a capsule's length onto local Z scale and its diameter onto X and Y.
 */
using UnityEngine;

namespace Okay
{
public class CapsuleODE : CapsuleBase
{
	public override void SetLengthAndDiameter(float length, float diameter)
	{
		transform.localScale = new Vector3(diameter, diameter, length);
	}
}
}
