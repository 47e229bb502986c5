/*
 * An empty component that adds nothing but the ISaving interface it implements.
 */
using UnityEngine;

namespace Okay
{
	public class DontSaveMeshes : MonoBehaviour, ISaving
	{
	} // DontSaveMeshes
}
