/*
 * Draws a gizmo at this object's world position, using the inspector-set size and color.
 */
using UnityEngine;

namespace Okay
{
	public class OkayDrawPosition : MonoBehaviour
	{
		// Gizmos
		public float size = 0.1f;
		public Color color = Color.white;

		void OnDrawGizmos()
		{
			this.transform.position.DrawGizmo(size,color);
		}

	}

}
