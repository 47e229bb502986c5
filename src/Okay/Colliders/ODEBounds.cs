using UnityEngine;

namespace Okay.Colliders
{
    /// <summary>
    /// Axis-aligned box stored as min and max, so it can live in native arrays and jobs.
    /// </summary>
    [System.Serializable]
    public struct ODEBounds
    {
        public Vector3 min;
        public Vector3 max;

        public ODEBounds(Vector3 min, Vector3 max)
        {
            this.min = min;
            this.max = max;
        }

        public ODEBounds(Bounds bounds) : this(bounds.min, bounds.max)
        {
        }

        /// <summary>Empty: encapsulating a point gives that point.</summary>
        public static ODEBounds Init => new ODEBounds(Vector3.one * float.MaxValue, Vector3.one * -float.MaxValue);

        public static implicit operator Bounds(ODEBounds b) => new Bounds((b.min + b.max) * 0.5f, b.max - b.min);

        public static implicit operator ODEBounds(Bounds b) => new ODEBounds(b);

        /// <summary>True when the boxes are apart on some axis; touching boxes are not excluded.</summary>
        public bool FullyExcludes(ODEBounds other) =>
            other.max.x < min.x || other.min.x > max.x ||
            other.max.y < min.y || other.min.y > max.y ||
            other.max.z < min.z || other.min.z > max.z;
    }
}
