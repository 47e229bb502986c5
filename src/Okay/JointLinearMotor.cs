/*
 * Two PropertyAttributes, JointLinearMotor and JointRotationalMotor, each store one tooltip
 * string, set once through the constructor and readonly afterwards.
 */
using UnityEngine;

namespace Okay
{
    public class JointLinearMotor : PropertyAttribute
    {
        public readonly string tooltip;

        public JointLinearMotor(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}

namespace Okay
{
    public class JointRotationalMotor : PropertyAttribute
    {
        public readonly string tooltip;

        public JointRotationalMotor(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}
