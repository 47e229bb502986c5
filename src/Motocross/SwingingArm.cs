/*
 * Each frame aims the arm at the wheel, using the body's up as roll reference.
 */
using UnityEngine;

namespace Motocross
{
    public class SwingingArm : MonoBehaviour
    {
        public Transform body;
        public Transform wheel;
        
        private void Update()
        {
            transform.LookAt(wheel, body.up);
        }
    }
}
