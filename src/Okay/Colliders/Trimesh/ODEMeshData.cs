/*
 * Stores a triangle mesh as a vertex array plus index triples, with per-triangle and overall
 * bounds, built from a Unity Mesh by CreateFromMesh, which can merge duplicate vertices first. It
 * also owns two query objects that take a collider's bounds expressed in the mesh's own space and
 * list the indices of triangles it may touch. One query returns every triangle; the other skips
 * triangles whose precomputed bounds lie fully outside. Use follows a fixed order:
 * CreateGetTouchedPrimitives or the field initializers, then InitGetTouchedPrimitives, then per
 * query SetColliderBoundsInTrimeshSpace, Execute and Count or GetKeys. DisposeGetTouchedPrimitives
 * frees the native bounds array.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Mathematics;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Collections;

namespace Okay.Colliders.Trimesh
{
    [CreateAssetMenu]
    public class ODEMeshData : ScriptableObject, IHasUserGuideText
    {
        public Mesh mesh;

        [OkayReadOnly]
        public Vector3[] vertices;
        [OkayReadOnly]
        public Triangle[] triangles;

        /// <summary>
        /// Read by CreateFromMesh; merging changes both vertices and the indices stored in
        /// triangles.
        /// </summary>
        public bool removeDuplicateVertices = true;


        [OkayReadOnly]
        public ODEBounds bounds;

        /// <summary>
        /// Returns one of the two stored query objects rather than a new one, so callers that
        /// choose the same technique share its output list; any other enum value falls back to
        /// returning all triangles.
        /// </summary>
        public GetTouchedPrimitives_Job GetTouchedPrimitives(GetTouchedPrimitivesTechnique algo)
        {
            switch (algo)
            {
                case GetTouchedPrimitivesTechnique.ReturnAllTriangles:
                    return _getTouchedPrimitives_returnAllTriangles;
                case GetTouchedPrimitivesTechnique.TestIndividualTriangles:
                    return _getTouchedPrimitives_testIndividualTrianglesAABBs;
            }

            return _getTouchedPrimitives_returnAllTriangles;
        }

        GetTouchedPrimitives_ReturnAllTriangles _getTouchedPrimitives_returnAllTriangles = new GetTouchedPrimitives_ReturnAllTriangles();
        GetTouchedPrimitives_TestIndividualTrianglesAABBs _getTouchedPrimitives_testIndividualTrianglesAABBs = new GetTouchedPrimitives_TestIndividualTrianglesAABBs();

        /// <summary>
        /// Replaces both query objects with fresh ones; the new bounds-testing query has no bounds
        /// array until InitGetTouchedPrimitives runs.
        /// </summary>
        public void CreateGetTouchedPrimitives()
        {
            _getTouchedPrimitives_testIndividualTrianglesAABBs = new GetTouchedPrimitives_TestIndividualTrianglesAABBs();
            _getTouchedPrimitives_returnAllTriangles = new GetTouchedPrimitives_ReturnAllTriangles();
        }

        /// <summary>
        /// nonTransformedVertices is indexed by the triangle indices of data, so it must line up
        /// with data.vertices after any duplicate merging.
        /// </summary>
        public void InitGetTouchedPrimitives(ODEMeshData data, Vector3[] nonTransformedVertices)
        {
            _getTouchedPrimitives_returnAllTriangles.Init(data);
            _getTouchedPrimitives_testIndividualTrianglesAABBs.Init(data, nonTransformedVertices);
        }

        public void DisposeGetTouchedPrimitives()
        {
            _getTouchedPrimitives_testIndividualTrianglesAABBs.Dispose();
            _getTouchedPrimitives_returnAllTriangles.Dispose();
        }


        public enum GetTouchedPrimitivesTechnique
        {
            TestIndividualTriangles = 2,
            ReturnAllTriangles = 3,
        }

        /// <summary>
        /// Base for the queries: the input bounds are set before Execute, and Execute fills
        /// _out_list, which every run reuses and clears.
        /// </summary>
        public abstract class GetTouchedPrimitives_Job
        {
            protected ODEBounds _inBoundsInTrimeshSpace;
            protected readonly List<int> _out_list = new List<int>(); 
            public abstract void Execute();
            /// <summary>
            /// The assignment relies on an implicit conversion from Bounds to ODEBounds.
            /// </summary>
            public virtual void SetColliderBoundsInTrimeshSpace(Bounds bounds)
            {
                _inBoundsInTrimeshSpace = bounds;
            }

            /// <summary>
            /// Copies the indices into list. The returned array aliases list and is only valid until
            /// list changes.
            /// </summary>
            public virtual NativeArray<int> GetKeys(NativeList<int> list)
            {
                list.Clear();
                int count = _out_list.Count;
                for (int i = 0; i < count; i++)
                {
                    list.Add(_out_list[i]);
                }

                return list.AsArray();
            }

            /// <summary>
            /// Number of indices found by the last Execute.
            /// </summary>
            public virtual int Count => _out_list.Count;
        }

        public class GetTouchedPrimitives_ReturnAllTriangles : GetTouchedPrimitives_Job
        {
            int _numTriangles;
            /// <summary>
            /// Captures only the triangle count, so later changes to data.triangles are not seen
            /// until Init runs again.
            /// </summary>
            public void Init(ODEMeshData data)
            {
                _numTriangles = data.triangles.Length;
            }

            public void Dispose()
            {

            }

            /// <summary>
            /// Lists every index from 0 to the triangle count minus one, ignoring the collider
            /// bounds; with 4 triangles it yields 0, 1, 2, 3.
            /// </summary>
            public override void Execute()
            {
                _out_list.Clear();

                for (int i = 0; i < _numTriangles; i++)
                {
                    _out_list.Add(i);
                }
            }
        }

        public class GetTouchedPrimitives_TestIndividualTrianglesAABBs : GetTouchedPrimitives_Job
        {
            [ReadOnly]
            NativeArray<ODEBounds> _inTriangleBoundsInTrimeshSpace;

            /// <summary>
            /// Builds the per-triangle bounds only once: if the array already exists, a later call
            /// changes nothing, even with other data, until Dispose releases it. The array uses the
            /// Persistent allocator, so it must be disposed explicitly.
            /// </summary>
            public void Init(ODEMeshData data, Vector3[] nonTransformedVertices)
            {
                if (!_inTriangleBoundsInTrimeshSpace.IsCreated)
                {
                    _inTriangleBoundsInTrimeshSpace = new NativeArray<ODEBounds>(data.triangles.Length, Allocator.Persistent);// NativeArray size is immutable,
                    for (int i = 0; i < data.triangles.Length; i++)
                    {
                        // Starts from ODEBounds.Init and grows to enclose the three corners.
                        Bounds bounds = ODEBounds.Init;

                        bounds.Encapsulate(nonTransformedVertices[data.triangles[i].i0]);
                        bounds.Encapsulate(nonTransformedVertices[data.triangles[i].i1]);
                        bounds.Encapsulate(nonTransformedVertices[data.triangles[i].i2]);

                        _inTriangleBoundsInTrimeshSpace[i] = bounds;
                    }
                }
            }

            public void Dispose()
            {
                {

                    if (_inTriangleBoundsInTrimeshSpace.IsCreated)
                    {
                        _inTriangleBoundsInTrimeshSpace.Dispose();
                    }
                }
            }

            /// <summary>
            /// Keeps each triangle whose bounds do not fully exclude the collider bounds, so
            /// overlapping boxes count as hits. Reading through a raw pointer avoids the
            /// NativeArray indexer on each element.
            /// </summary>
            public unsafe override void Execute()
            {
                _out_list.Clear();

                int length = _inTriangleBoundsInTrimeshSpace.Length;
                ODEBounds* ptr = (ODEBounds*)_inTriangleBoundsInTrimeshSpace.GetUnsafeReadOnlyPtr();

                for (int i = 0; i < length; i++)
                {
                    if (!ptr[i].FullyExcludes(_inBoundsInTrimeshSpace))
                    {
                        _out_list.Add(i);
                    }
                }
            }
        }

        [System.Serializable]
        public struct Triangle
        {
            public int i0, i1, i2;
            public ushort pad;
            public ODEBounds bounds;
            /// <summary>
            /// Takes the per-axis min and max of the three corners; for corners (0,0,0), (2,1,0)
            /// and (1,3,-1) it gives min (0,0,-1) and max (2,3,0). It reads meshData.vertices, so
            /// the indices must already refer to the final vertex array.
            /// </summary>
            public void ComputeMinMax(ODEMeshData meshData)
            {

                bounds.min = meshData.vertices[i0];
                bounds.min = Vector3.Min(bounds.min, meshData.vertices[i1]);
                bounds.min = Vector3.Min(bounds.min, meshData.vertices[i2]);
                bounds.max = meshData.vertices[i0];
                bounds.max = Vector3.Max(bounds.max, meshData.vertices[i1]);
                bounds.max = Vector3.Max(bounds.max, meshData.vertices[i2]);
            }
        }

        /// <summary>
        /// With no triangles the bounds keep their start values, so min exceeds max and the result
        /// is negative.
        /// </summary>
        public Vector3 Size => bounds.max - bounds.min;

        public string GetUserGuideText()
        {
            return
"<b>ODE Trimesh Data</b> to be used by a <b>ODE Trimesh Collider</b>.\n" +
"It is a ScriptableObject (belongs to a Unity project, not a scene) and can be assigned to many instances of ODE Trimesh Collider.\n" +
"ODE Trimesh Data can be constructed from a Mesh.\n" +
"\n" +
"1.It is first created using Tools/ODE/Create ODE Trimesh Data.\n" +
"2.Assign a Mesh.\n" +
"3.Press Create from Mesh.\n" +
"\n" +
"Then you can assign the ODE Trimesh Data to a ODE Trimesh Collider in a scene.";
        }

        /// <summary>
        /// Merges equal vertices with a linear search per vertex, which is quadratic in the vertex
        /// count, using Unity's Vector3 equality, which accepts vectors within a small tolerance.
        /// Each original vertex maps to the first matching unique one, and the indices are
        /// rewritten through that map. Example: vertices A, B, A with indices 0, 1, 2 become
        /// vertices A, B and indices 0, 1, 0. It overwrites vertices, so it must run after vertices
        /// holds the mesh's array.
        /// </summary>
        int[] RemoveDuplicateVertices(int[] indices)
        {
            int[] remappedIndices;

            Vector3[] origVertices = vertices;

            List<Vector3> uniqueVertices = new List<Vector3>();
            List<int> oldToNew = new List<int>();

            for (int i = 0; i < origVertices.Length; i++)
            {
                int index = uniqueVertices.Count;
                for (int j = 0; j < uniqueVertices.Count; j++)
                {
                    if (origVertices[i] == uniqueVertices[j])
                    {
                        index = j;
                        break;
                    }
                }

                if (index == uniqueVertices.Count)
                {
                    uniqueVertices.Add(origVertices[i]);
                }

                oldToNew.Add(index);
            }

            remappedIndices = new int[indices.Length];
            for (int i = 0; i < remappedIndices.Length; i++)
            {
                remappedIndices[i] = oldToNew[indices[i]];
            }

            vertices = uniqueVertices.ToArray();

            return remappedIndices;
        }

        /// <summary>
        /// Copies indices and vertices from mesh, optionally merges duplicates, then fills
        /// triangles and the overall bounds. The triangle count comes from integer division, so
        /// leftover indices beyond a multiple of three are dropped. The progress bar calls are
        /// skipped when editorFunctionalities is null.
        /// </summary>
        public void CreateFromMesh(IEditorFunctionalities editorFunctionalities)
        {
            if (editorFunctionalities != null)
            {
                editorFunctionalities.DisplayProgressBar("Create From Mesh", "", 0.0f);
            }

            int[] indices = mesh.triangles;
            int numberOfTriangles = indices.Length / 3;

            triangles = new Triangle[numberOfTriangles];
            vertices = mesh.vertices;

            if (removeDuplicateVertices)
            {
                indices = RemoveDuplicateVertices(indices);
            }

            // Starts at the extremes so that the first triangle's min and max replace them.
            bounds.min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            bounds.max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for (int ti = 0; ti < numberOfTriangles; ti++)
            {
                triangles[ti].i0 = indices[ti * 3];
                triangles[ti].i1 = indices[ti * 3 + 1];
                triangles[ti].i2 = indices[ti * 3 + 2];
                // Must follow the vertex merge, since it reads vertices through the remapped
                // indices.
                triangles[ti].ComputeMinMax(this);

                bounds.min = Vector3.Min(bounds.min, triangles[ti].bounds.min);
                bounds.max = Vector3.Max(bounds.max, triangles[ti].bounds.max);
            }

            if (editorFunctionalities != null)
            {
                editorFunctionalities.ClearProgressBar();
            }
        }
    }
}
