using Unity.Mathematics;
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// 3x3 operations on the upper-left block of a Matrix4x4, as used for inertia tensors and
    /// rotations.
    /// </summary>
    public static class Matrix4x4Extension
    {
        public static Vector3 GetColumn3(this Matrix4x4 m, int i) => new Vector3(m[0, i], m[1, i], m[2, i]);

        public static void SetColumn3(ref this Matrix4x4 m, int i, Vector3 v)
        {
            m[0, i] = v.x;
            m[1, i] = v.y;
            m[2, i] = v.z;
        }

        /// <summary>Rᵀ v with the 3x3 block.</summary>
        public static Vector3 MultiplyVectorByTranspose(this Matrix4x4 R, Vector3 v) =>
            new Vector3(Vector3.Dot(R.GetColumn3(0), v), Vector3.Dot(R.GetColumn3(1), v), Vector3.Dot(R.GetColumn3(2), v));

        /// <summary>The cross product matrix [a]×, so that [a]× b = a × b; [3,3] is 1.</summary>
        public static Matrix4x4 SetCrossMatrixPlus(Vector3 a)
        {
            var m = Matrix4x4.zero;
            m[0, 1] = -a.z; m[0, 2] = a.y;
            m[1, 0] = a.z; m[1, 2] = -a.x;
            m[2, 0] = -a.y; m[2, 1] = a.x;
            m[3, 3] = 1;
            return m;
        }

        /// <summary>Product of the 3x3 blocks; [3,3] is 1 and the rest of row and column 3 is 0.</summary>
        public static Matrix4x4 Multiply3x3(Matrix4x4 a, Matrix4x4 b)
        {
            var m = Matrix4x4.zero;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j];
            m[3, 3] = 1;
            return m;
        }

        /// <summary>Sum of the first three rows; row 3 is a's.</summary>
        public static Matrix4x4 Add4x3(Matrix4x4 a, Matrix4x4 b)
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 4; j++)
                    a[i, j] += b[i, j];
            return a;
        }

        public static float3x3 GetFloat3x3(this Matrix4x4 m) => new float3x3(m.GetColumn3(0), m.GetColumn3(1), m.GetColumn3(2));
    }
}
