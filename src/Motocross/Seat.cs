/*
 * Holds the grip and peg points and the main frame body a rider attaches to.
 */
using Okay;
using Okay.Demos;
using UnityEngine;

namespace Motocross
{
    public class Seat : MonoBehaviour
    {
        public Transform handle_L;
        public Transform handle_R;
        public Transform footPeg_L;
        public Transform footPeg_R;

        public ODERigidbody mainFrame;
    }
}
