/*
 * Asset, creatable from the Create menu, that holds a material and primitive meshes for gizmos
 * plus fixed cone and cylinder scale and offset vectors.
 */
using UnityEngine;

namespace Okay
{
    [CreateAssetMenu]
    public class ODEGizmosParameters : ScriptableObject
    {
        public Material material;
        public Mesh cone;
        public Mesh cylinder;
        public Mesh cube;
        public Mesh sphere;

        public readonly Vector3 coneScaleOne = new Vector3(0.5f, 0.5f, 0.5f);
        public readonly Vector3 coneTransOne = new Vector3(0f, 0f, 1f);
        public readonly Vector3 cylinderScaleOne = new Vector3(0.25f, 0.25f, 1f);

    }
}
