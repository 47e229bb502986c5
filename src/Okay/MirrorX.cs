using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Mirror through the YZ plane (right side to left side).
    /// </summary>
    public static class MirrorX
    {
        public static Vector3 MirrorPos(Vector3 pos) => new Vector3(-pos.x, pos.y, pos.z);

        /// <summary>Pitch stays; yaw and roll change sign.</summary>
        public static Vector3 MirrorEuler(Vector3 euler) => new Vector3(euler.x, -euler.y, -euler.z);
    }
}
