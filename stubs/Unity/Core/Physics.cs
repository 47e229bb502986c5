// Stand-in for UnityEngine's PhysX side (Unity is not on this machine): simulates nothing; colliders, Rigidbody, joints hold values; raycasts and the trigger pass use bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // The Rigidbody on this object or the nearest one above it.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t._parent)
                {
                    var rb = t._go.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        // World-space AABB of the shape.
        public Bounds bounds => WorldBounds();

        /// <summary>
        /// This also backs bounds, which here is computed even for a disabled collider or a
        /// collider on an inactive object. Unity's Collider.bounds is an empty box in those cases.
        /// </summary>
        internal virtual Bounds WorldBounds() => Box(Vector3.zero, Vector3.zero);
        internal Bounds Box(Vector3 center, Vector3 extents)
        {
            var m = transform.localToWorldMatrix;
            var e = new Vector3(
                Math.Abs(m.m00) * extents.x + Math.Abs(m.m01) * extents.y + Math.Abs(m.m02) * extents.z,
                Math.Abs(m.m10) * extents.x + Math.Abs(m.m11) * extents.y + Math.Abs(m.m12) * extents.z,
                Math.Abs(m.m20) * extents.x + Math.Abs(m.m21) * extents.y + Math.Abs(m.m22) * extents.z);
            return new Bounds(m.MultiplyPoint3x4(center), e * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds WorldBounds() => Box(center, size * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds WorldBounds()
        {
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), new Vector3(2 * r, 2 * r, 2 * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds WorldBounds()
        {
            var e = new Vector3(radius, radius, radius);
            e[Math.Clamp(direction, 0, 2)] = Math.Max(radius, height * 0.5f);
            return Box(center, e);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds WorldBounds()
        {
            if (sharedMesh == null) return base.WorldBounds();
            var b = sharedMesh.bounds;
            return Box(b.center, b.extents);
        }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        /// <summary>
        /// centerOfMass and inertiaTensor are plain stored values here, starting at zero and one.
        /// Unity computes both from the attached colliders and the mass until they are set by hand.
        /// </summary>
        public Vector3 centerOfMass { get; set; }
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public float maxAngularVelocity { get; set; } = 7f;
        public float sleepThreshold { get; set; } = 0.005f;

        // Mass-normalised kinetic energy below the threshold, as PhysX decides.
        public bool IsSleeping() => 0.5f * (velocity.sqrMagnitude + angularVelocity.sqrMagnitude) < sleepThreshold;
        // Nothing integrates forces in the stand-in.
        public void AddForce(Vector3 force) { }
        public void AddTorque(Vector3 torque) { }
        public void AddForceAtPosition(Vector3 force, Vector3 position) { }
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) =>
            velocity + Vector3.Cross(angularVelocity, transform.TransformPoint(relativePoint) - transform.TransformPoint(centerOfMass));
    }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public struct JointDrive { public float maximumForce; }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public JointDrive angularXDrive { get; set; } = new JointDrive { maximumForce = float.MaxValue };
        public Vector3 targetAngularVelocity { get; set; }
        public Quaternion targetRotation { get; set; } = Quaternion.identity;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        static readonly uint[] s_ignore = new uint[32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { s_ignore[layer1] |= 1u << layer2; s_ignore[layer2] |= 1u << layer1; }
            else { s_ignore[layer1] &= ~(1u << layer2); s_ignore[layer2] &= ~(1u << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (s_ignore[layer1] >> layer2 & 1) != 0;

        static bool Live(Collider c) => !c._destroyed && c.enabled && c._go.activeInHierarchy && !c._go.isAsset;

        // Slab test against each collider's world bounds; rays starting inside a collider do not hit it. Unsorted, as Unity.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0) return 0;
            int n = 0;
            foreach (var c in Host.s_colliders)
            {
                if (n >= results.Length) break;
                if (!Live(c) || (layerMask & 1 << c._go.layer) == 0) continue;
                var b = c.WorldBounds();
                Vector3 lo = b.min, hi = b.max;
                float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (dir[i] == 0) { miss = origin[i] < lo[i] || origin[i] > hi[i]; continue; }
                    float t0 = (lo[i] - origin[i]) / dir[i], t1 = (hi[i] - origin[i]) / dir[i];
                    if (t0 > t1) (t0, t1) = (t1, t0);
                    if (t0 > tIn) { tIn = t0; axis = i; }
                    tOut = Math.Min(tOut, t1);
                    miss = tIn > tOut;
                }
                if (miss || axis < 0 || tIn < 0 || tIn > maxDistance) continue;
                results[n++] = new RaycastHit { point = origin + dir * tIn, distance = tIn, collider = c };
            }
            return n;
        }

        struct Entry { public Collider c; public Rigidbody rb; public Vector3 min, max; }
        static Dictionary<(int, int), (Collider, Collider)> s_pairs = new Dictionary<(int, int), (Collider, Collider)>();
        static Dictionary<(int, int), (Collider, Collider)> s_next = new Dictionary<(int, int), (Collider, Collider)>();

        // After each fixed step: Enter on the first step two colliders' bounds overlap, Stay on the following ones,
        // for pairs with a trigger, a Rigidbody on one side and colliding layers.
        internal static void Pass()
        {
            Host.s_colliders.RemoveAll(c => c._destroyed);
            var list = new List<Entry>();
            foreach (var c in Host.s_colliders)
                if (Live(c)) { var b = c.WorldBounds(); list.Add(new Entry { c = c, rb = c.attachedRigidbody, min = b.min, max = b.max }); }
            list.Sort((a, b) => a.min.x.CompareTo(b.min.x));
            s_next.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                var a = list[i];
                for (int j = i + 1; j < list.Count && list[j].min.x <= a.max.x; j++)
                {
                    var b = list[j];
                    if (!a.c.isTrigger && !b.c.isTrigger || a.rb is null && b.rb is null || ReferenceEquals(a.rb, b.rb)) continue;
                    if (a.min.y > b.max.y || b.min.y > a.max.y || a.min.z > b.max.z || b.min.z > a.max.z) continue;
                    if (GetIgnoreLayerCollision(a.c._go.layer, b.c._go.layer)) continue;
                    var (p, q) = a.c.GetInstanceID() < b.c.GetInstanceID() ? (a.c, b.c) : (b.c, a.c);
                    s_next[(p.GetInstanceID(), q.GetInstanceID())] = (p, q);
                }
            }
            // Only Enter and Stay are ever sent. A pair that stops overlapping just drops out of
            // the next map without any message, whereas Unity sends OnTriggerExit to both sides.
            foreach (var kv in s_next)
                Send(kv.Value, s_pairs.ContainsKey(kv.Key) ? Host.Msg.OnTriggerStay : Host.Msg.OnTriggerEnter);
            (s_pairs, s_next) = (s_next, s_pairs);
        }

        static void Send((Collider, Collider) pair, Host.Msg msg) { Send(pair.Item1, pair.Item2, msg); Send(pair.Item2, pair.Item1, msg); }
        // To the collider's object, and to its Rigidbody's object when that is another one.
        static void Send(Collider self, Collider other, Host.Msg msg)
        {
            if (self._destroyed) return;
            Host.SendGO(self._go, msg, other);
            var rb = self.attachedRigidbody;
            if (rb != null && rb._go != self._go) Host.SendGO(rb._go, msg, other);
        }

        internal static void Reset()
        {
            Array.Clear(s_ignore);
            s_pairs.Clear();
        }
    }
}
