// Stand-in for UnityEngine.Object (Unity is not on this machine): identity, destroyed-counts-as-null, Destroy, Instantiate, FindObjectsByType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }
    public enum FindObjectsInactive { Exclude, Include }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int s_nextId;
        readonly int _id = ++s_nextId;
        internal string _name = "";
        internal bool _destroyed, _dying;

        /// <summary>
        /// Reading or setting the name of a destroyed object still works in this stub. Unity throws
        /// a MissingReferenceException there.
        /// </summary>
        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value;
        public int GetInstanceID() => _id;

        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && _destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => _destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // Destroy takes effect at the end of the frame; DestroyImmediate at once.
        public static void Destroy(Object obj) => Host.Destroy(obj);
        public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);

        public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Instantiate(original, null, true, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serializer.Instantiate(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Serializer.Instantiate(original, parent, instantiateInWorldSpace, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Serializer.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Serializer.Instantiate(original, parent, true, position, rotation);

        // Scene objects only (no prefabs or other assets), in creation order.
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Query<T>(false, false).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            var r = Query<T>(findObjectsInactive == FindObjectsInactive.Include, true);
            return r.Count > 0 ? r[0] : null;
        }

        static List<T> Query<T>(bool includeInactive, bool first) where T : Object
        {
            var r = new List<T>();
            foreach (var g in Host.s_objects)
            {
                if (g._destroyed || g.isAsset || !includeInactive && !g.activeInHierarchy) continue;
                if (g is T t) r.Add(t);
                else foreach (var c in g._components) if (c is T tc) r.Add(tc);
                if (first && r.Count > 0) break;
            }
            return r;
        }
    }
}
