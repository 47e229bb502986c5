using UnityEngine;

namespace Okay
{
    /**
     * https://en.wikipedia.org/wiki/Spring%E2%80%93mass_system
     * https://mathworld.wolfram.com/DampingRatio.html
     * https://courses.lumenlearning.com/boundless-physics/chapter/simple-harmonic-motion/
     */
    public class SpringAndDampingAttribute : PropertyAttribute
    {
    }
}
