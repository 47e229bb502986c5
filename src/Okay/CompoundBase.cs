using UnityEngine;

namespace Okay
{
// Should be used only by ODERigidbody.cs
public abstract class CompoundBase : MonoBehaviour
{
	public abstract void Init();
}
}
