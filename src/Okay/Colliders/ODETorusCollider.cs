/*
 * Models a torus in local space, with a ring of radius r around the local z axis in the XY plane
 * and a tube of radius s. Contacts with planes and spheres are computed directly against that
 * shape. Every other pairing goes to the multi-sphere base class, which is given
 * approximateUsingNumBalls points on the ring centreline, each with radius s. InitAfterResetScales
 * can rebuild the render mesh from r and s, and it grows the attached SphereCollider to r + s;
 * GetBounds uses the same r + s.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Okay.Colliders
{
    [RequireComponent(typeof(SphereCollider))]
    public class ODETorusCollider : ODEMultiSphereCollider
    {
        /// <summary>
        /// This is the smallest separation of the two projected points in CollideWithPlane before
        /// it falls back to a sideways point.
        /// </summary>
        private const float EPSILON = 1e-09f;

        [Tooltip("distance from center of hole to center of tube")]
        public float r = 0.5f;
        [Tooltip("distance from center of tube to outside of tube")]
        public float s = 0.1f;
        [Tooltip("measured in degrees around the tube")]
        [Range(0, 90)]
        public float contactZoneSize = 60f;
        /// <summary>
        /// A fractional value yields the next whole number of points, while the angular spacing
        /// still uses the fractional value.
        /// </summary>
        [Range(1, 100)]
        public float approximateUsingNumBalls = 50f;
        [Tooltip("generate MeshFilter for rendering purposes from r and s")]
        public bool generateMesh = true;


        public override string GetUserGuideText()
        {
            return base.GetUserGuideText() + "\n\n<b>ODE Torus Collider</b> will not take parameters(R, S) from the UnityEngine Collider.";
        }

        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();

            if (generateMesh == true)
            {
                GenerateMesh();
            }

            // Change collider size to enclose the torus.
            var collider = gameObject.GetComponent<SphereCollider>();
            if (collider != null)
            {
                collider.radius = r + s;
            }
        }

        public override void Awake()
        {
            base.Awake();
            typeName = "ODETorusCollider";
        }

        public override unsafe Collide CollideDelegate(ODECollider other)
        {
            switch (other.typeName)
            {
                case "ODEPlaneCollider": 
                    // No vertices are passed here, so CollideWithPlane skips its in-polygon
                    // filter.
                    return (first, second, contactGeoms) => ((ODETorusCollider)first).CollideWithPlane(((ODEPlaneCollider)second).GetPlane(), contactGeoms, null, 0);
                case "ODESphereCollider": 
                    return (first, second, contactGeoms) => ((ODETorusCollider)first).CollideWithSphere((ODESphereCollider)second, contactGeoms);
            }
            return base.CollideDelegate(other);
        }

        public override void SetMass(MassBehaviourODE massBehaviour)
        {
            switch (massBehaviour.computeMode)
            {
                case MassBehaviourBase.ComputeMode.ValueIsDensity:
                    massBehaviour.mass.SetTorus(massBehaviour.value, 2, r, s);
                    break;
                case MassBehaviourBase.ComputeMode.ValueIsFinalMass:
                    massBehaviour.mass.SetTorusTotal(massBehaviour.value, 2, r, s);
                    break;
            }
        }

        #region Collision functions.


        // pos				- return position, even if function returned false.
        // false			- the ray is parallel to the plane (pos is ray.origin), or the intersection lies behind the ray origin.
        // true				- pos is the intersection of the plane and the ray.
        static bool FindIntersectionPlaneRay(Ray ray, Plane plane, out Vector3 pos)
        {
            // The ray: pOrig + t * pDir, t >= 0
            // The plane: pPlane.n * x + pPlane.d = 0
            // (pOrig + t * pDir) * pPlane.n + pPlane.d = 0;
            // t = -(pOrig * pPlane.n + pPlane.d) / (pDir * pPlane.n)

            var k = -plane.distance - Vector3.Dot(plane.normal, ray.origin);
            var s = Vector3.Dot(plane.normal, ray.direction);
            if (s == 0)
            {
                pos = ray.origin;
                return false;
            }

            // With Unity's plane form n·x + distance = 0, the hit parameter is k / s. Plane y = 0,
            // origin (0, 2, 0) and direction (0, -1, 0) give k = -2, s = -1, distance 2 and pos
            // (0, 0, 0). pos is written even for hits behind the origin.
            var distance = k / s;
            pos = ray.origin + distance * ray.direction;
            if (distance < 0) return false;
            return true;
        }
#endregion

        unsafe bool IsInside(Unity.Mathematics.float3* triangle, int numVertices, Unity.Mathematics.float3 normal, Vector3 p)
        {
            // checks if the projection of p on the plane created from the triangle is within the projection of the triangle on the plane.
            for (var i = 0; i < numVertices; i++)
            {
                var v = triangle[(i + 1) % numVertices] - triangle[i]; // a vector from v0 to v1
                // Each edge plane passes through its start vertex with a normal pointing left of
                // the edge as seen from the normal side. The point must be on or in front of every
                // edge plane, so the vertices have to wind counter-clockwise around normal.
                var direction = Unity.Mathematics.math.cross(normal, v); // direction orthogonal to the normal and the edge. Used for the plane representing the edge.

                var edgePlane = new Plane(Unity.Mathematics.math.normalize(direction), (Vector3)triangle[i]);

                var distanceToPointWithDirection = edgePlane.GetDistanceToPoint(p);

                var insideTriangleEdgePlane = distanceToPointWithDirection >= 0;

                if (insideTriangleEdgePlane == false) // If the point p, is outside of the triangle projection. (For any 3 or 4 vertices)
                {
                    return false;
                }
            }
            return true;
        }

        [Unity.Burst.BurstCompile]
        float FindTubePosition(Unity.Mathematics.float3 point, out Unity.Mathematics.float3 bestPointC)
        {
            // The point's polar angle in local XY picks the nearest ring centreline point. For r =
            // 0.5 and point (2, 0, 0), bestPointC is (0.5, 0, 0) and the result is 1.5. Points on
            // the local z axis resolve to +x, because atan2(0, 0) is 0.
            var a = Unity.Mathematics.math.atan2(point.y, point.x);

            Unity.Mathematics.float3 direction = default;
            Unity.Mathematics.math.sincos(a, out direction.y, out direction.x);
            bestPointC = direction * r;

            return Unity.Mathematics.math.length(bestPointC - point);
        }

        [Unity.Burst.BurstCompile]
        int CollideWithSphere(ODESphereCollider sphere, ODEContactGeomList contactGeoms)
        {
            var dist = (transform.position - sphere.transform.position).magnitude;
            // Cheap rejection: the centres must be closer than the outer torus radius plus the
            // sphere radius.
            if (dist < r + s + sphere.radius)
            {
                var sphereLocalPos = (Unity.Mathematics.float3)transform.InverseTransformPoint(sphere.transform.position);
                var sDist = FindTubePosition(sphereLocalPos, out var pTorus);
                // The real test needs the sphere centre, measured in torus local space, to lie
                // within s plus the sphere radius of the centreline.
                if (sDist < s + sphere.radius)
                {
                    // Returning ODE contact.
                    var sPos = (Unity.Mathematics.float3)sphere.transform.position;
                    var pContact = new ODEContactGeom();
                    var torusContactPos = (Unity.Mathematics.float3)transform.TransformPoint((Vector3)pTorus);
                    // If the centreline point lies outside the sphere, the contact goes on the
                    // sphere surface facing it; otherwise it goes halfway between the two points.
                    // The normal then runs from the centreline point to the contact.
                    if (Unity.Mathematics.math.length(torusContactPos - sPos) > sphere.radius)
                    {
                        pContact.pos = (Vector3)(sPos + Unity.Mathematics.math.normalize(torusContactPos - sPos) * sphere.radius);
                    }
                    else
                    {
                        pContact.pos = (Vector3)((torusContactPos + sPos) / 2f);
                    }
                    pContact.normal = (Vector3)Unity.Mathematics.math.normalize((Unity.Mathematics.float3)pContact.pos - torusContactPos);
                    pContact.depth = s + sphere.radius - sDist;
                    pContact.side1 = 11; // torus contact point id
                    pContact.side2 = 0;
                    contactGeoms.Add(pContact);
                    return 1;
                }
            }
            return 0;
        }

        unsafe int CollideWithPlane(Plane plane, ODEContactGeomList contactGeoms, Unity.Mathematics.float3* dv, int numVertices)
        {
            // Two contact positions near the plane.
            Vector3 p0;
            // p0 and p1 start on the torus axis, s either side of the centre, and are then dropped
            // along -plane.normal onto the shifted plane.
            Vector3 p1;
            {
                // p0/p1 positioned on the last edge of the torus.
                var edge0 = p0 = transform.position - transform.forward * s;
                var edge1 = p1 = transform.position + transform.forward * s;

                // move the plane s meters towards the center (This is to get our last
                // edge on brick into the equation)
                plane.distance -= s;

                // intersection points of last edge of the torus with plane.
                FindIntersectionPlaneRay(new Ray(edge0, -plane.normal), plane, out p0);
                FindIntersectionPlaneRay(new Ray(edge1, -plane.normal), plane, out p1);
            }

            // pd is the in-plane part of the axis segment, and it is zero when the local z axis
            // lies along the plane normal. The return values above are ignored because pos is
            // written either way.
            var pd = p0 - p1;
            if (pd.magnitude < EPSILON)
            {
                // The two points coincide, try again with a point to the side.
                var edge1 = p1 = transform.position + transform.right * s;

                // Find intersection
                FindIntersectionPlaneRay(new Ray(edge1, -plane.normal), plane, out p1);

                pd = p0 - p1;
                Debug.Assert(pd.magnitude >= EPSILON, this); // should not happen that we have invalid geometry.
            }


            // pNormal lies in the plane at right angles to the axis. Crossing it with the axis
            // gives the ring direction nearest the plane normal, so ±r along it reach the ring
            // points nearest to and farthest from the plane.
            var pNormal = Vector3.Cross(plane.normal, pd);
            pd = Vector3.Cross(pNormal, transform.forward);
            pd.Normalize();
            pd *= r;
            var numCollided = 0;
            for (var i = 0; i < 2; i++)
            {
                var pos = transform.position;
                switch (i)
                {
                    case 0:
                        pos += pd;
                        break;
                    case 1:
                        pos -= pd;
                        break;
                }
                // Because the plane was shifted by s, this is s minus the ring point's distance to
                // the original plane. With plane y = 0, s = 0.1 and a point at height 0.04, the
                // depth is 0.06.
                var depth = -plane.GetDistanceToPoint(pos);

                if (depth > 0)
                {
                    // When vertices are given, only accept positions within the projected triangle.
                    if ((dv != null && numVertices != 0) == false || IsInside(dv, numVertices, plane.normal, pos) == true)
                    {
                        // A nonzero zone gives two contacts per ring point, each carrying half the
                        // depth. They sit at plus and minus half the zone angle (±30 degrees for
                        // 60) around the tube from its surface point facing the plane.
                        if (contactZoneSize > 0)
                        {
                            pNormal.Normalize();
                            var q = Quaternion.AngleAxis(contactZoneSize * 0.5f, pNormal);
                            var pContact = new ODEContactGeom();
                            pContact.depth = depth * 0.5f;
                            pContact.pos = pos - (q * (plane.normal * s));
                            pContact.side1 = 10;
                            pContact.normal = -plane.normal;
                            contactGeoms.Add(pContact);
                            numCollided++;

                            // for opposite direction of rotation around the normal vector.
                            q = Quaternion.AngleAxis(-contactZoneSize * 0.5f, pNormal);
                            pContact = new ODEContactGeom();
                            pContact.depth = depth * 0.5f;
                            pContact.pos = pos - (q * (plane.normal * s));
                            pContact.side1 = 10;
                            pContact.normal = -plane.normal;
                            contactGeoms.Add(pContact);
                            numCollided++;
                        }
                        else
                        {
                            var pContact = new ODEContactGeom();
                            pContact.depth = depth;
                            pContact.pos = pos - plane.normal * s;
                            pContact.side1 = 10;
                            pContact.normal = -plane.normal;
                            contactGeoms.Add(pContact);
                            numCollided++;
                        }
                    }
                }
            }

            return numCollided;
        }

        void GenerateMesh()
        {
            var mf = gameObject.GetComponent<MeshFilter>();
            if (!mf)
            {
                mf = gameObject.AddComponent<MeshFilter>();
            }

            // Uses 40 segments around the ring and 20 around the tube. GenerateSharedMesh does the
            // same for the shared mesh, creating one when absent.
            GenerateMesh(mf.mesh, r, s, 40, 20);
        }

        [ContextMenu("Okay Generate SharedMesh")]
        public void GenerateSharedMesh()
        {
            var mf = gameObject.GetComponent<MeshFilter>();
            if (!mf)
            {
                mf = gameObject.AddComponent<MeshFilter>();
            }
            if (!mf.sharedMesh)
            {
                mf.sharedMesh = new Mesh();
            }

            GenerateMesh(mf.sharedMesh, r, s, 40, 20);
        }

        public static void GenerateMesh(Mesh mesh, float r, float s, int nR, int nS)
        {
            var verts = new List<Vector3>();
            var indices = new List<int>();

            Vector3 forward = Vector3.forward * s;
            for (int iR = 0; iR < nR; ++iR)
            {
                var angleR = Mathf.PI * 2 * iR / nR;
                // Each ring step places a tube circle around its centreline point, spanned by the
                // outward radial direction and local z, both of length s.
                Vector3 cylinderPos = new Vector3(r * Mathf.Cos(angleR), r * Mathf.Sin(angleR), 0f);
                var start = cylinderPos.normalized * s;
                // Vertex iR * nS + iS is tube step iS of ring step iR. The six indices form two
                // triangles joining this ring step to the next, wrapping by modulo, so 40 by 20
                // gives 800 vertices and 1600 triangles.
                var index = iR * nS;
                var indexNext = ((iR + 1) % nR) * nS;
                for (int iS = 0; iS < nS; ++iS)
                {
                    var angleS = Mathf.PI * 2 * iS / nS;
                    var pos = cylinderPos + start * Mathf.Cos(angleS) + forward * Mathf.Sin(angleS);
                    verts.Add(pos);
                    indices.Add(index + iS);
                    indices.Add(indexNext + ((iS + 1) % nS));
                    indices.Add(index + ((iS + 1) % nS));
                    indices.Add(indexNext + ((iS + 1) % nS));
                    indices.Add(index + iS);
                    indices.Add(indexNext + iS);
                }
            }

            // Clearing the triangles first keeps the old index list from referring past the end of
            // a shorter new vertex array.
            mesh.triangles = null;
            mesh.vertices = verts.ToArray();
            mesh.triangles = indices.ToArray();
            mesh.RecalculateNormals();
        }

        public override Bounds GetBounds(Matrix4x4 worldToTriMesh, Vector3 inverseWorldScale)
        {
            var t = worldToTriMesh * transform.localToWorldMatrix;
            // The bounds are a cube of side 2 * (r + s) around the torus origin in tri-mesh space,
            // scaled per axis by inverseWorldScale.
            var size = (r + s) * 2;
            var bounds = new Bounds(t.MultiplyPoint(Vector3.zero), new Vector3(size, size, size));
            bounds.center = Vector3.Scale(bounds.center, inverseWorldScale);
            bounds.extents = Vector3.Scale(bounds.extents, inverseWorldScale);
            return bounds;
        }
        protected override IEnumerable<Vector3> GetWorkingSpherePositions()
        {
            // Yields nothing unless both radii are positive; otherwise it yields evenly spaced
            // world-space points on the ring centreline.
            if (r > 0 && s > 0)
            {
                float deltaAngle = 2 * Mathf.PI / approximateUsingNumBalls;
                float angleR = 0f;
                for (int i = 0; i < approximateUsingNumBalls; ++i)
                {
                    Vector3 relativePos = new Vector3(r * Mathf.Cos(angleR), r * Mathf.Sin(angleR), 0f);
                    yield return transform.TransformPoint(relativePos);

                    angleR += deltaAngle;
                }
            }
        }

        protected override float GetWorkingSphereRadius()
        {
            // Each working sphere takes the tube radius, so it fills the tube cross-section at its
            // point.
            return s;
        }
    }
}
