using UnityEngine;

namespace Okay
{
    public static class TransformExtension
    {
        /// <summary>World axis; NOTSET gives zero.</summary>
        public static Vector3 GetAxis(Axis axis)
        {
            switch (axis)
            {
                case Axis.X: return Vector3.right;
                case Axis.Y: return Vector3.up;
                case Axis.Z: return Vector3.forward;
                case Axis.NegativeX: return Vector3.left;
                case Axis.NegativeY: return Vector3.down;
                case Axis.NegativeZ: return Vector3.back;
                default: return Vector3.zero;
            }
        }

        /// <summary>The transform's axis in world space.</summary>
        public static Vector3 GetAxis(this Transform t, Axis axis) => t.rotation * GetAxis(axis);

        public static int GetDepthInHierarchy(this Transform t)
        {
            int depth = 0;
            for (var p = t.parent; p; p = p.parent)
                depth++;
            return depth;
        }

        /// <summary>
        /// Moves the transform to the centre of gravity, leaving its children where they are, and
        /// expresses the mass about that point in the transform's own frame. massInWorldFrame tells
        /// that mass is oriented as the world (summed from the parts); otherwise it is local.
        /// </summary>
        public static void RepositionAtCOG(this Transform t, ODEMass mass, bool massInWorldFrame)
        {
            if (massInWorldFrame)
                mass.Rotate(Matrix4x4.Rotate(Quaternion.Inverse(t.rotation)));
            Vector3 cog = mass.cog;
            // A mass entered by hand has no inverses yet.
            if (cog.IsExactlyZero() || !mass.IsValid())
            {
                mass.ComputeInverse();
                return;
            }
            Vector3 worldCog = t.TransformPoint(cog);
            var children = new Transform[t.childCount];
            var positions = new Vector3[t.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = t.GetChild(i);
                positions[i] = children[i].position;
            }
            t.position = worldCog;
            for (int i = 0; i < children.Length; i++)
                children[i].position = positions[i];
            mass.Translate(-cog);
        }
    }
}
