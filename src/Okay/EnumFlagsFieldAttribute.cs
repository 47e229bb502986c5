using UnityEngine;

namespace Okay
{
    /**
     * This attribute allows to choose multiple enum values at once using offsets and an editor script written for any enum
     */
    public class EnumFlagsFieldAttribute : PropertyAttribute
    {
    }
}
