using UnityEngine;

namespace Okay
{
// Should be used only by ODERigidbody.cs
public abstract class CapsuleBase : MonoBehaviour
{
	/// <summary>
	/// Takes the capsule length without its caps, plus the diameter.
	/// </summary>
	public abstract void SetLengthAndDiameter(float length, float diameter);
}
}
