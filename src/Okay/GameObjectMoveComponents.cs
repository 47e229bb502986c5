using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Moves or copies components between GameObjects at run time, with their serialized fields.
    /// </summary>
    public static class GameObjectMoveComponents
    {
        static bool IsOneOf(Type type, List<Type> types) => types.Exists(t => t.IsAssignableFrom(type));

        /// <summary>
        /// Copies the components of go whose type is in typesToCopy onto a new child at go's pose,
        /// then removes from go those whose type is in typesToRemove. A component in both lists is
        /// moved. The child wakes once all its components are copied.
        /// </summary>
        public static GameObject MoveComponents(GameObject go, List<Type> typesToCopy, List<Type> typesToRemove)
        {
            var child = new GameObject(go.GetName("_moved"));
            child.SetActive(false);
            child.layer = go.layer;
            child.transform.SetParent(go.transform, false);
            foreach (var c in go.GetComponents<Component>())
            {
                if (!(c is Transform) && IsOneOf(c.GetType(), typesToCopy))
                    CopyComponent(c, child);
            }
            var components = go.GetComponents<Component>();
            for (int i = components.Length - 1; i >= 0; i--)
            {
                if (!(components[i] is Transform) && IsOneOf(components[i].GetType(), typesToRemove))
                    UnityEngine.Object.DestroyImmediate(components[i]);
            }
            child.SetActive(true);
            return child;
        }

        /// <summary>Copies the first component of the given type on from onto to.</summary>
        public static Component CopyComponent(Type type, GameObject from, GameObject to) => CopyComponent(from.GetComponent(type), to);

        static Component CopyComponent(Component original, GameObject to)
        {
            var copy = to.AddComponent(original.GetType());
            if (original is MonoBehaviour behaviour)
            {
                CopyFields(original, copy, typeof(MonoBehaviour));
                ((MonoBehaviour)copy).enabled = behaviour.enabled;
            }
            else
            {
                // Unity's own components keep their state behind properties; the shared mesh and
                // material are copied, not the per-object instances that mesh and material make.
                foreach (var p in original.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (p.CanWrite && p.GetIndexParameters().Length == 0 && !p.DeclaringType.IsAssignableFrom(typeof(Component)) && p.Name != "mesh" && p.Name != "material")
                        p.SetValue(copy, p.GetValue(original));
                }
            }
            return copy;
        }

        /// <summary>Copies the serialized fields (public or [SerializeField]) declared below stopType.</summary>
        static void CopyFields(object from, object to, Type stopType)
        {
            for (var t = from.GetType(); t != null && t != stopType; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        f.SetValue(to, CopyValue(f.GetValue(from)));
                }
            }
        }

        /// <summary>
        /// Serializable classes of the project are copied by value, as Unity's serializer does;
        /// objects and everything else are shared.
        /// </summary>
        static object CopyValue(object value)
        {
            var type = value?.GetType();
            if (type == null || type.IsValueType || type.Assembly != typeof(GameObjectMoveComponents).Assembly || !type.IsDefined(typeof(SerializableAttribute), false))
                return value;
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, typeof(object));
            return copy;
        }
    }

    public static class GameObjectExtension
    {
        /// <summary>The first enabled behaviour of go that implements T, or null.</summary>
        public static Behaviour GetActiveBehaviourWithInterface<T>(this GameObject go) where T : class
        {
            foreach (var b in go.GetComponents<Behaviour>())
                if (b is T && b.enabled)
                    return b;
            return null;
        }

        public static string GetName(this GameObject go, string suffix) => go.name + suffix;

        public static void DestroyAllChildren(this GameObject go)
        {
            foreach (Transform child in go.transform)
                UnityEngine.Object.Destroy(child.gameObject);
        }

        public static T TryAddComponent<T>(this GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        public static void DestroyImmediateAllChildren(this Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--)
                UnityEngine.Object.DestroyImmediate(t.GetChild(i).gameObject);
        }
    }
}
