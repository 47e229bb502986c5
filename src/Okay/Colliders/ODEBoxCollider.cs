using UnityEngine;

namespace Okay.Colliders
{
    /// <summary>
    /// Box shape; box pairs are computed here, its pairs with planes, spheres, rays, meshes and
    /// terrains by those colliders, and its mass by the base SetMass.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class ODEBoxCollider : ODECollider
    {
        [Tooltip("Size from attached UnityEngine Box")]
        [OkayReadOnly]
        public Vector3 size;

        public override void Awake()
        {
            base.Awake();
            typeName = "ODEBoxCollider";
        }

        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();
            var collider = gameObject.GetComponent<BoxCollider>();
            Debug.Assert(collider != null, this);
            size = collider.size;
        }

        public override Collide CollideDelegate(ODECollider other)
        {
            switch (other.typeName)
            {
                case "ODEBoxCollider":
                    return (first, second, contactGeoms) => CollideWithBox((ODEBoxCollider)first, (ODEBoxCollider)second, contactGeoms);
            }
            return null;
        }

        /// <summary>
        /// Bounds of the eight corners in the tri-mesh space, divided by its world scale.
        /// </summary>
        public override Bounds GetBounds(Matrix4x4 worldToTriMesh, Vector3 inverseWorldScale)
        {
            var t = worldToTriMesh * transform.localToWorldMatrix;
            var bounds = new Bounds(t.MultiplyPoint(Vector3.zero), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(i & 1, (i >> 1) & 1, i >> 2) * 2 - Vector3.one;
                bounds.Encapsulate(t.MultiplyPoint(Vector3.Scale(corner, size * 0.5f)));
            }
            bounds.center = Vector3.Scale(bounds.center, inverseWorldScale);
            bounds.extents = Vector3.Scale(bounds.extents, inverseWorldScale);
            return bounds;
        }

        /// <summary>
        /// Separating-axis test over the three face axes of each box and their nine cross products;
        /// the normal points from a to b. On a face axis, the face of the other box turned toward
        /// that face is clipped to its sides, and each clipped point below it is a contact. On an
        /// edge axis one contact lies midway between the two closest edges.
        /// </summary>
        static unsafe int CollideWithBox(ODEBoxCollider a, ODEBoxCollider b, ODEContactGeomList contactGeoms)
        {
            Matrix4x4 ma = a.transform.localToWorldMatrix, mb = b.transform.localToWorldMatrix;
            Vector3 ha = a.size * 0.5f, hb = b.size * 0.5f;
            Vector3 d = b.transform.position - a.transform.position;
            float bestDepth = float.PositiveInfinity;
            Vector3 normal = Vector3.zero;
            int bestAxis = -1;
            for (int k = 0; k < 15; k++)
            {
                Vector3 axis = k < 3 ? ma.GetColumn3(k) : k < 6 ? mb.GetColumn3(k - 3)
                    : Vector3.Cross(ma.GetColumn3((k - 6) / 3), mb.GetColumn3((k - 6) % 3));
                // Parallel edges give no axis; the face axes cover them.
                if (axis.sqrMagnitude < 1e-8f)
                    continue;
                axis.Normalize();
                float depth = Extent(ma, ha, axis) + Extent(mb, hb, axis) - Mathf.Abs(Vector3.Dot(d, axis));
                if (depth < 0)
                    return 0;
                // An edge axis must be clearly shallower, so faces lying on one another keep
                // their face contacts.
                if ((k < 6 ? depth : depth * 1.05f) < bestDepth)
                {
                    bestDepth = depth;
                    bestAxis = k;
                    normal = Vector3.Dot(d, axis) < 0 ? -axis : axis;
                }
            }

            if (bestAxis < 6)
            {
                // The reference face belongs to the box whose axis won; n leaves it toward the
                // other box, whose face most turned against n is the incident face.
                bool onA = bestAxis < 3;
                Matrix4x4 mr = onA ? ma : mb, mi = onA ? mb : ma;
                Vector3 hr = onA ? ha : hb, hi = onA ? hb : ha;
                Vector3 n = onA ? normal : -normal;
                Vector3 origin = mr.GetColumn3(3);
                int inc = 0;
                for (int i = 1; i < 3; i++)
                    if (Mathf.Abs(Vector3.Dot(mi.GetColumn3(i), n)) > Mathf.Abs(Vector3.Dot(mi.GetColumn3(inc), n)))
                        inc = i;
                int u = (inc + 1) % 3, v = (inc + 2) % 3;
                Vector3 centre = mi.GetColumn3(3) - origin - mi.GetColumn3(inc) * (Mathf.Sign(Vector3.Dot(mi.GetColumn3(inc), n)) * hi[inc]);
                Vector3 du = mi.GetColumn3(u) * hi[u], dv = mi.GetColumn3(v) * hi[v];
                Vector3* face = stackalloc Vector3[9], clipped = stackalloc Vector3[9];
                face[0] = centre + du + dv;
                face[1] = centre - du + dv;
                face[2] = centre - du - dv;
                face[3] = centre + du - dv;
                int count = 4;
                for (int j = 0; j < 3; j++)
                {
                    if (j == bestAxis % 3)
                        continue;
                    Vector3 side = mr.GetColumn3(j);
                    Trimesh.ODEMeshCollider.ODEMeshColliderBox_Job._cldClipPolyToPlane(face, count, clipped, out count, new Vector4(-side.x, -side.y, -side.z, hr[j]));
                    Trimesh.ODEMeshCollider.ODEMeshColliderBox_Job._cldClipPolyToPlane(clipped, count, face, out count, new Vector4(side.x, side.y, side.z, hr[j]));
                }

                int added = 0;
                for (int i = 0; i < count; i++)
                {
                    float depth = hr[bestAxis % 3] - Vector3.Dot(n, face[i]);
                    if (depth > 0)
                    {
                        contactGeoms.Add(new ODEContactGeom { pos = face[i] + origin, normal = normal, depth = depth });
                        added++;
                    }
                }
                return added;
            }

            // The edge of each box parallel to the winning axis pair that lies furthest toward
            // the other box.
            Vector3 ea = ma.GetColumn3((bestAxis - 6) / 3), eb = mb.GetColumn3((bestAxis - 6) % 3);
            Vector3 pa = ma.GetColumn3(3), pb = mb.GetColumn3(3);
            for (int i = 0; i < 3; i++)
            {
                if (i != (bestAxis - 6) / 3)
                    pa += ma.GetColumn3(i) * (Mathf.Sign(Vector3.Dot(ma.GetColumn3(i), normal)) * ha[i]);
                if (i != (bestAxis - 6) % 3)
                    pb -= mb.GetColumn3(i) * (Mathf.Sign(Vector3.Dot(mb.GetColumn3(i), normal)) * hb[i]);
            }
            Trimesh.ODEMeshCollider.ODEMeshColliderBox_Job._cldClosestPointOnTwoLines(pa, ea, pb, eb, out float s, out float t);
            contactGeoms.Add(new ODEContactGeom { pos = (pa + ea * s + pb + eb * t) * 0.5f, normal = normal, depth = bestDepth });
            return 1;
        }

        /// <summary>
        /// Half length of the box's projection on a unit axis.
        /// </summary>
        static float Extent(Matrix4x4 m, Vector3 half, Vector3 axis)
        {
            return half.x * Mathf.Abs(Vector3.Dot(m.GetColumn3(0), axis))
                + half.y * Mathf.Abs(Vector3.Dot(m.GetColumn3(1), axis))
                + half.z * Mathf.Abs(Vector3.Dot(m.GetColumn3(2), axis));
        }
    }
}
