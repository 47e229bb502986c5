using UnityEngine;

namespace Okay
{
    /**
     * https://forum.unity.com/threads/inspector-field-as-read-only.1370311/
     * https://discussions.unity.com/t/647766/17
     * Works for scalars and vector types.
     * Works for Vector3 as well as for Quaternion.
     */
    public class OkayReadOnlyIfPlayingAttribute : PropertyAttribute
    {
    }
}
