/*
 * Keeps this object's LineRenderer stretched between two world positions that subclasses supply,
 * refreshing both ends every frame, edit mode included.
 */
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Draw the distance between two points
    /// </summary>
    [ExecuteInEditMode]
    public abstract class DrawBaseDistance : MonoBehaviour
    {
        private LineRenderer _lineRenderer;

        protected abstract Vector3 Pos0 { get; }
        protected abstract Vector3 Pos1 { get; }

        /// <summary>
        /// Subclasses that override this must call base, or Update finds no LineRenderer.
        /// </summary>
        protected virtual void Awake()
        {
            _lineRenderer = gameObject.GetComponent<LineRenderer>();
            Debug.Assert(_lineRenderer);
        }

        private void Update()
        {
            _lineRenderer.useWorldSpace = true;
            _lineRenderer.SetPosition(0, Pos0);
            _lineRenderer.SetPosition(1, Pos1);
        }
    }
}
