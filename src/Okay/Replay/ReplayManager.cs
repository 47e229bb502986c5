/*
 * Declares a singleton component whose only member is a buffer size constant of 1000.
 */
using UnityEngine;

namespace Okay.Replay
{
    public class ReplayManager : MonoSingleton<ReplayManager>
    {
        public const int BUFFER_SIZE = 1000;
    }
}
