/*
 * Lists the three axes, their negatives, and a NOTSET member.
 */
namespace Okay
{
    public enum Axis
    {
        X,
        Y,
        Z,
        NegativeX,
        NegativeY,
        NegativeZ,
        NOTSET
    }
}
