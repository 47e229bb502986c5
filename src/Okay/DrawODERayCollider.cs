/*
 * Draws an ODERayCollider's ray as a world-space line from the object's position along its forward
 * axis, with the length read from the collider every frame. The line is shown only while this
 * component is enabled.
 */
using Okay.Colliders;
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Assumption: the collider is always alligned with the wheel
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(ODERayCollider))]
    [RequireComponent(typeof(LineRenderer))]
    public class DrawODERayCollider : MonoBehaviour
    {
        private LineRenderer _lineRenderer;
        private ODERayCollider _odeRayCollider;

        private void Awake()
        {
            _lineRenderer = gameObject.GetComponent<LineRenderer>();
            _odeRayCollider = gameObject.GetComponent<ODERayCollider>();
        }

        private void OnEnable()
        {
            _lineRenderer.enabled = true;
        }

        private void OnDisable()
        {
            _lineRenderer.enabled = false;
        }

        private void Update()
        {
            _lineRenderer.useWorldSpace = true;
            _lineRenderer.SetPosition(0, transform.position);
            // transform.forward has unit length, so the far end lies length units ahead: length 2
            // at the origin facing +z ends at (0, 0, 2).
            _lineRenderer.SetPosition(1, transform.position + transform.forward * _odeRayCollider.length);
        }
    }
}
