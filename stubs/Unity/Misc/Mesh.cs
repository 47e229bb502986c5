// Stand-in for UnityEngine.Mesh and MeshFilter (Unity is not on this machine): a real vertex/index store with computed bounds and normals; nothing is uploaded.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        // Arrays are never changed in place (setters and getters copy), so a cloned Mesh may share them.
        Vector3[] m_Vertices = Array.Empty<Vector3>(), m_Normals = Array.Empty<Vector3>();
        Vector2[] m_Uv = Array.Empty<Vector2>();
        int[] m_Triangles = Array.Empty<int>();
        Matrix4x4[] m_Bindposes = Array.Empty<Matrix4x4>();
        Bounds m_Bounds;

        public Mesh() { }

        internal Mesh Copy() => new Mesh
        {
            name = name + " Instance", m_Vertices = m_Vertices, m_Normals = m_Normals, m_Uv = m_Uv, indexFormat = indexFormat,
            m_Triangles = m_Triangles, m_Bindposes = m_Bindposes, m_Bounds = m_Bounds
        };

        // Setting vertices recalculates the bounds, as Unity. A vertex array smaller than the triangles need is refused.
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                value ??= Array.Empty<Vector3>();
                foreach (int i in m_Triangles)
                    if (i >= value.Length) { Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array."); return; }
                m_Vertices = (Vector3[])value.Clone();
                if (m_Normals.Length != value.Length) m_Normals = Array.Empty<Vector3>();
                RecalculateBounds();
            }
        }

        // null clears the triangles; indices out of the vertex range are refused.
        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                value ??= Array.Empty<int>();
                if (value.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
                foreach (int i in value)
                    if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                m_Triangles = (int[])value.Clone();
            }
        }

        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = value == null ? Array.Empty<Vector2>() : (Vector2[])value.Clone(); }
        public Rendering.IndexFormat indexFormat { get; set; }
        public Bounds bounds => m_Bounds;

        public Matrix4x4[] bindposes
        {
            get => (Matrix4x4[])m_Bindposes.Clone();
            set => m_Bindposes = value == null ? Array.Empty<Matrix4x4>() : (Matrix4x4[])value.Clone();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Per vertex: the sum of the area-weighted normals of its triangles, normalized.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
            {
                int a = m_Triangles[t], b = m_Triangles[t + 1], c = m_Triangles[t + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] bool m_Instanced;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }

        // The first read copies the shared mesh (or makes an empty one) and the filter keeps that instance.
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced) { m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh(); m_Instanced = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
