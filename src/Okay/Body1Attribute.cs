/*
 * Empty PropertyAttribute with no members; it only tags a serialized field.
 */
using UnityEngine;

namespace Okay
{
    public class Body1Attribute : PropertyAttribute
    {
    }
}
