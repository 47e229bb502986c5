/*
 * Keeps a scaled copy of an unscaled source mesh on the MeshFilter and on any MeshCollider. It
 * scales on Awake and registers with ODEEngine while enabled. After reset scales, it multiplies
 * its scale by the ODEResetScale world scale and rebuilds.
 */
using UnityEngine;

namespace Okay
{
    public class ODEScaleMesh : AwakeInEditMode, ISaving, IAfterResetScales
    {
        public Mesh sharedMesh;
        public Vector3 scale = Vector3.one;

        void ScaleMeshFilter()
        {
            var mf = gameObject.GetComponent<MeshFilter>();
            if (mf && sharedMesh)
            {
                // Each rebuild starts from the unscaled sharedMesh, so vertex scaling never
                // compounds; only the scale field accumulates.
                var unscaledMesh = sharedMesh;
                var scaledMesh = GameObject.Instantiate(unscaledMesh);
                var u = unscaledMesh.vertices;
                var scaledVertices = new Vector3[u.Length];
                for (int i = 0; i < u.Length; i++)
                {
                    scaledVertices[i] = Vector3.Scale(u[i], scale);
                }
                scaledMesh.vertices = scaledVertices;
                // Bounds are recomputed because replacing the vertices leaves the old bounds in
                // place.
                scaledMesh.RecalculateBounds();
                mf.mesh = scaledMesh;

                var meshCollider = gameObject.GetComponent<MeshCollider>();
                if (meshCollider)
                {
                    meshCollider.sharedMesh = scaledMesh;
                }
            }
        }

        public override void Awake()
        {
            ScaleMeshFilter();
        }

        public virtual void OnEnable()
        {
            Debug.Assert(ODEEngine.Exists);
            ODEEngine.Instance.Register(this);
        }

        public virtual void OnDisable()
        {
            if (ODEEngine.Exists)
            {
                ODEEngine.Instance.Unregister(this);
            }
        }

        public void InitAfterResetScales()
        {
            var rs = gameObject.GetComponent<ODEResetScale>();
            if (rs)
            {
                // Multiplies the field in place: scale (1,1,1) with WorldScale (2,1,1) maps vertex
                // (0.5,0.5,0.5) to (1,0.5,0.5).
                scale.Scale(rs.WorldScale);
            }
            ScaleMeshFilter();
        }

        /// <summary>
        /// Order 1 puts mesh scaling ahead of mass summing, which uses order 30.
        /// </summary>
        public int GetInitAfterResetScalesOrder() { return 1; }
    }
}
