/*
 * Bakes a GameObject's world scale into its mesh and primitive colliders, then resets the
 * Transform scale to one while keeping its world pose. Each instance registers with ODEEngine
 * while enabled and carries a hierarchy depth that CompareTo orders by. SaveTransform must run
 * before ApplyScale, since ApplyScale reads only the cached position, rotation and lossy scale.
 */
using System;
using UnityEngine;

namespace Okay
{
    [HelpURL("https://www.product-docs.example/documentation/")]
    public class ODEResetScale : MonoBehaviour, IComparable<ODEResetScale>, IHasUserGuideText
    {
        int _depthInHierarchy;

        Vector3 _worldPosition;
        Quaternion _worldRotation;
        Vector3 _worldScale;

        public string GetUserGuideText()
        {
            return @"The engine partly supports scaling and nesting.
This allows for example easy creation of scenes with boxes of various sizes.

When this behaviour starts, it will apply Transform's scale to the GameObject's components, then set Transform's scale to {1, 1, 1}.

Currently supported components (for which scale will be applied):
- MeshFilter
- BoxCollider
- SphereCollider
- ODE Ray Collider
- ODE Trimesh Collider
- ODE Terrain Collider";
        }

        protected void Awake()
        {
            OkayLogger.Log(OkayLogger.LogType.LifeCycle, gameObject.name + " ODEResetScale Awake()", this);
            OnlyOneInstance.Check(this);
        }

        private void OnEnable()
        {
            OkayLogger.Log(OkayLogger.LogType.LifeCycle, gameObject.name + " ODEResetScale OnEnable()", this);
            Debug.Assert(ODEEngine.Exists);
            ODEEngine.Instance.RegisterResetScale(this);
        }

        private void OnDisable()
        {
            OkayLogger.Log(OkayLogger.LogType.LifeCycle, gameObject.name + " ODEResetScale OnDisable()", this);
            if (ODEEngine.Exists)
            {
                ODEEngine.Instance.UnregisterResetScale(this);
            }
        }

        /// <summary>
        /// Caches the world pose and lossy scale. ApplyScale restores this pose, so a scale reset
        /// made meanwhile on a parent does not move this object.
        /// </summary>
        public void SaveTransform()
        {
            _worldPosition = transform.position;
            _worldRotation = transform.rotation;
            _worldScale = transform.lossyScale;
        }

        public Vector3 WorldScale => _worldScale;

        /**
         * Derived classes should either call the base class version of this function, or implement it themselves.
         */
        public void ApplyScale()
        {
            var mf = gameObject.GetComponent<MeshFilter>();

            // Vertices are not scaled here. An ODEScaleMesh pointing at the unscaled shared mesh
            // is added, and an existing one is kept as is.
            if (mf)
            {
                var scaledMesh = gameObject.GetComponent<ODEScaleMesh>();
                if (!scaledMesh)
                {
                    scaledMesh = gameObject.AddComponent<ODEScaleMesh>();
                    scaledMesh.sharedMesh = mf.sharedMesh;
                }
            }

            var box = gameObject.GetComponent<BoxCollider>();
            if (box)
            {
                // Example: center (0.5,0,0) and size (1,1,1) with scale (2,3,4) become center
                // (1,0,0) and size (2,3,4).
                box.center = Vector3.Scale(box.center, _worldScale);
                box.size = Vector3.Scale(box.size, _worldScale);
            }

            var sphere = gameObject.GetComponent<SphereCollider>();
            if (sphere)
            {
                // Only the z scale is used: radius 0.5 with scale (2,3,4) becomes 2.
                sphere.radius *= _worldScale.z;
            }

            transform.localScale = Vector3.one;
            transform.position = _worldPosition;
            transform.rotation = _worldRotation;
        }

        public int CompareTo(ODEResetScale other)
        {
            // A smaller depth compares lower, so an ascending sort lists shallower objects first.
            return _depthInHierarchy.CompareTo(other._depthInHierarchy);
        }

        public void SetDepthInHierarchy(int depth)
        {
            _depthInHierarchy = depth;
        }
    }
}
