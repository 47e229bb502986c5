/*
 * PropertyAttribute that holds one description string, fixed at construction.
 */
using UnityEngine;

namespace Okay
{
    public class OkayDescription : PropertyAttribute
    {
        public readonly string description;

        public OkayDescription(string description)
        {
            this.description = description;
        }
    }
}
