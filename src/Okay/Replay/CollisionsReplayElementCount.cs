/*
 * Declares an empty Unity component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Okay.Replay
{
    public class CollisionsReplayElementCount : MonoBehaviour
    {
    }
}
