/*
 * Empty PropertyAttribute that only marks a field and carries no data.
 */
using UnityEngine;

namespace Okay
{
    public class Matrix3x3Attribute : PropertyAttribute
    {
    }
}
