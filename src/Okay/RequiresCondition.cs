using UnityEngine;

namespace Okay
{
    public class RequiresCondition : PropertyAttribute
    {
        /**
         * The condition is a simple string presumed to point to another member of the same class,
         * either a simple bool, an enum, or a int.
         *
         * If it's  int or an enum then it's converted to a bool based on if it's non-zero.
         */
        public readonly string condition;
        /// <summary>
        /// The field is shown only when the condition's value equals expected.
        /// </summary>
        public readonly bool expected;
        public RequiresCondition(string condition, bool expected)
        {
            this.condition = condition;
            this.expected = expected;
        }
    }
}
