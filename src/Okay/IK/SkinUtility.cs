/*
 * Editor helpers for a skinned mesh. DumpBones logs every bone slot by index with its name, or
 * notes the slots whose bone is null. RestoreBindPose collects bind poses from all skinned meshes
 * under the parent and sets each bone's local position and rotation back to them, redirecting
 * ragdoll bones to their RagdollLimb.Root.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Okay.IK
{
    [RequireComponent(typeof(SkinnedMeshRenderer))]
    public class SkinUtility : MonoBehaviour
    {
        public void DumpBones()
        {
            // Diagnostic dump bones out to help find the missing bone causing a discard.
            var skin = gameObject.GetComponent<SkinnedMeshRenderer>();
            var str = transform.parent.name+"\n";
            int i = 0;
            foreach (var bone in skin.bones)
            {
                if (bone != null)
                {
                    str += $"Bone {i}, {bone.name}\n";
                }
                else
                {
                    str += $"Bone {i} has been removed.\n";
                }

                i++;
            }

            Debug.Log(
                str);
        }
        
        public void RestoreBindPose()
        {
            // Foreach bone transform, collect all the transforms and binding poses.
            //
            // bone bind pose is in parent's space, parent merged into bind pose, multiply by root's parent bind pose.inverse to make it local to skin
            var skins = transform.parent.GetComponentsInChildren<SkinnedMeshRenderer>();

            var bindposeAccumulator = new Dictionary<Transform, Matrix4x4>();

            foreach (var skin in skins)
            {
                for ( int i = 0; i <skin.bones.Length;i++)
                {
                    var bone = skin.bones[i];
                    // When several skins share a bone, the first skin's bind pose is kept.
                    if (bone != null && !bindposeAccumulator.ContainsKey(bone))
                    {
                        bindposeAccumulator.Add(bone, skin.sharedMesh.bindposes[i]);
                    }
                }
            }
            
            foreach( var kvp in bindposeAccumulator)
            {
                var key = kvp.Key;
                if( key.GetComponent<RagdollLimb>())
                {
                    // The pose lands on the ragdoll root, which sits above the bone after
                    // reparenting, while the bone's own bind pose is still used.
                    key = key.GetComponent<RagdollLimb>().Root;
                }

                var value = kvp.Value;

                Matrix4x4 bindOrWorldTransform;
                // Without a collected parent, the inverse bind pose (the bone's transform in mesh
                // space) is used directly as the local transform.
                if (!bindposeAccumulator.ContainsKey(key.parent))
                {
                    bindOrWorldTransform = value.inverse;
                }
                else
                {
                    // Local equals parentBind times childBind inverse, written here as the inverse
                    // of childBind times parentBind inverse.
                    bindOrWorldTransform = value * bindposeAccumulator[key.parent].inverse;
                    bindOrWorldTransform = bindOrWorldTransform.inverse;
                }
                // Only translation and rotation are restored; scale is left unchanged.
                key.localPosition = bindOrWorldTransform.MultiplyPoint(Vector3.zero);
                key.localRotation = bindOrWorldTransform.rotation;
            }

            Debug.Log($"Reset {bindposeAccumulator.Count} bones to bind pose");
        }
    }
}
