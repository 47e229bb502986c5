/*
 * Holds the three helper transforms that IKLimb poses and reads while solving a limb.
 */
using UnityEngine;

namespace Okay.IK
{
    public class IKManager : MonoBehaviour
    {
        public Transform upperArm;
        public Transform forearm;
        public Transform hand;

        void Update()
        {
        }
    }
}
