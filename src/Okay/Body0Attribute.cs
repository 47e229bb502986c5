/*
 * Empty PropertyAttribute that only marks a field and carries no data.
 */
using UnityEngine;

namespace Okay
{
    public class Body0Attribute : PropertyAttribute
    {
    }
}
