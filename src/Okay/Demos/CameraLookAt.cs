/*
 * Turns this object to face the target every frame, keeping world up.
 */
using UnityEngine;

namespace Okay.Demos
{
    public class CameraLookAt : MonoBehaviour
    {
        public Transform target;

        void Update()
        {
            transform.LookAt(target, Vector3.up);
        }
    }
}
