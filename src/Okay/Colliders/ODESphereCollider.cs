/*
 * Gives the ODE layer a sphere shape whose radius is copied from the attached SphereCollider.
 * CollideDelegate returns sphere–sphere and sphere–box routines, and each appends at most one
 * ODEContactGeom and returns how many it added. The ray test checks the ray point nearest the
 * centre and, if that misses, both segment ends. GetBounds and SetMass pass the same radius to the
 * broad-phase box and to the mass setup.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Okay.Colliders
{
    [RequireComponent(typeof(SphereCollider))]
    public class ODESphereCollider : ODECollider
    {
        [Tooltip("Radius from attached UnityEngine Sphere")]
        [OkayReadOnly]
        public float radius;

        public override void Awake()
        {
            base.Awake();
            typeName = "ODESphereCollider";
        }

        public override Collide CollideDelegate(ODECollider other)
        {
            // Pairs are matched on the other collider's typeName string, and any type without a
            // case gets null.
            switch (other.typeName)
            {
                case "ODESphereCollider":
                    return (first, second, contactGeoms) =>
                        ((ODESphereCollider)first).CollideWithSphere((ODESphereCollider)second, contactGeoms);
                case "ODEBoxCollider":
                    return (first, second, contactGeoms) => dCollideSphereBox((ODESphereCollider)first, (ODEBoxCollider)second, contactGeoms);
            }
            return null;
        }

        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();

            var collider = gameObject.GetComponent<SphereCollider>();
            Debug.Assert(collider != null, this);
            // The collision tests below use this value directly as a world distance, with no
            // transform scale applied.
            radius = collider.radius;
        }

        public int CollideWithSphere(ODESphereCollider sphere, ODEContactGeomList contactGeoms)
        {
            var d = transform.position - sphere.transform.position;
            float len = d.magnitude;
            // Depth is the sum of the radii minus the centre distance. Radii 1 and 1 with centres
            // 1.5 apart give 0.5, while touching or separated spheres add no contact.
            var depth = -(len - (radius + sphere.radius));
            if (depth > 0)
            {
                var pcontact = new ODEContactGeom();
                // The normal points from this sphere toward the other one, along x when the centres
                // coincide. The contact point lies on the other sphere's surface along that line.
                pcontact.normal = len > 0 ? -d / len : Vector3.right;
                pcontact.pos = sphere.transform.position - pcontact.normal * sphere.radius;
                pcontact.depth = depth;
                contactGeoms.Add(pcontact);
                return 1;
            }

            return 0;
        }

        int CollideWithPoint(Vector3 point, ODEContactGeomList contactGeoms)
        {
            var d = transform.position - point;
            var len = d.magnitude;
            // Depth is the radius minus the point's distance from the centre. The normal runs from
            // the centre toward the point, and the point itself is the contact position.
            var depth = -(len - radius);
            if (depth > 0)
            {
                var pcontact = new ODEContactGeom();
                pcontact.normal = -d.normalized;
                pcontact.pos = point;
                pcontact.depth = depth;
                contactGeoms.Add(pcontact);
                return 1;
            }

            return 0;
        }

        public int CollideWithRay(ODERayCollider ray, ODEContactGeomList contactGeoms)
        {
            int count = 0;
            ray.GetRay(out var unityRay, out var len);
            // closest point on ray to sphere
            var distanceAlongRay = Vector3.Dot(unityRay.direction, transform.position - unityRay.origin);
            // Forward is a unit vector, so the dot product is how far along the ray the
            // perpendicular from the centre lands. With origin 0, forward +z, len 10 and centre
            // (0.5, 0, 3), the test point is (0, 0, 3), which lies 0.5 inside a radius-1 sphere.
            if (distanceAlongRay >= 0 && distanceAlongRay <= len)
            {
                count += CollideWithPoint(unityRay.origin + unityRay.direction * distanceAlongRay, contactGeoms);
            }

            // Both segment ends are tried only when that point misses, so up to two contacts can
            // be returned.
            if (count == 0)
            {
                var segment = ray.GetRay();
                count += CollideWithPoint(segment.origin, contactGeoms);
                count += CollideWithPoint(segment.end, contactGeoms);
            }

            return count;
        }

        static int dCollideSphereBox(ODESphereCollider sphere1, ODEBoxCollider box2, ODEContactGeomList contactGeoms)
        {
            bool outside = false;
            // The offset is projected onto the box matrix columns and each component is clamped to
            // the half size. outside records whether any clamp fired.
            var p = sphere1.transform.position - box2.transform.position;
            var sides = new Vector3();
            Vector3 closestLocal;

            // calculate the closest point in the box
            var R = box2.transform.localToWorldMatrix;
            sides.x = box2.size.x * 0.5f;
            closestLocal.x = Vector3.Dot(p, Matrix4x4Extension.GetColumn3(R, 0)); // dDOT14 = dot product with inverse matrix (transform vector from global to local space)
            if (closestLocal.x < -sides.x)
            {
                closestLocal.x = -sides.x;
                outside = true;
            }
            if (closestLocal.x > sides.x)
            {
                closestLocal.x = sides.x; // local coords
                outside = true;
            }

            sides.y = box2.size.y * 0.5f;
            closestLocal.y = Vector3.Dot(p, Matrix4x4Extension.GetColumn3(R, 1));
            if (closestLocal.y < -sides.y)
            {
                closestLocal.y = -sides.y;
                outside = true;
            }
            if (closestLocal.y > sides.y)
            {
                closestLocal.y = sides.y;
                outside = true;
            }

            sides.z = box2.size.z * 0.5f;
            closestLocal.z = Vector3.Dot(p, Matrix4x4Extension.GetColumn3(R, 2));
            if (closestLocal.z < -sides.z)
            {
                closestLocal.z = -sides.z;
                outside = true;
            }
            if (closestLocal.z > sides.z)
            {
                closestLocal.z = sides.z;
                outside = true;
            }

            // sphere center inside box
            if (!outside)
            {
                // Inside the box, the nearest face wins. Half sizes (1, 1, 1) and local centre
                // (0.8, 0.1, -0.3) give face gaps 0.2, 0.9 and 0.7, so the +x face is chosen.
                float min_depth = sides.x - Mathf.Abs(closestLocal.x);
                int best = 0;
                for (int i = 1; i < 3; i++)
                {
                    float depth = sides[i] - Mathf.Abs(closestLocal[i]);
                    if (depth < min_depth)
                    {
                        min_depth = depth;
                        best = i;
                    }
                }

                var pContact = new ODEContactGeom();
                pContact.pos = sphere1.transform.position;
                var normal = Vector3.zero;
                normal[best] = closestLocal[best] > 0 ? 1 : -1;
                // The chosen face axis is mapped to world space and negated, so the normal points
                // into the box. Depth is the face gap plus the radius, which is how far the sphere
                // must move to clear that face.
                pContact.normal = -R.MultiplyVector(normal);
                pContact.depth = min_depth + sphere1.radius;

                contactGeoms.Add(pContact);

                return 1;
            }
            else
            {
                // point on box closest to sphere
                Vector3 closest = R.MultiplyVector(closestLocal);

                // vector from sphere center to closest point
                var normal = p - closest;

                // p - closest runs from the box surface to the sphere centre, so depth is the
                // radius minus that gap. A gap equal to the radius still yields a zero-depth
                // contact.
                float depth = sphere1.radius - normal.magnitude;
                if (depth < 0) return 0;

                var pContact = new ODEContactGeom();
                pContact.pos = closest + box2.transform.position;
                pContact.normal = -normal.normalized;
                pContact.depth = depth;
                contactGeoms.Add(pContact);
                return 1;
            }
        }

        public override Bounds GetBounds(Matrix4x4 worldToTriMesh, Vector3 inverseWorldScale)
        {
            // The bounds are a cube of side 2 * radius around the sphere origin mapped into
            // tri-mesh space. Its centre and extents are then scaled per axis by
            // inverseWorldScale.
            var t = worldToTriMesh * transform.localToWorldMatrix;
            var size = radius * 2;
            var bounds = new Bounds(t.MultiplyPoint(Vector3.zero), new Vector3(size, size, size));
            bounds.center = Vector3.Scale(bounds.center, inverseWorldScale);
            bounds.extents = Vector3.Scale(bounds.extents, inverseWorldScale);
            return bounds;
        }

        public override void SetMass(MassBehaviourODE massBehaviour)
        {
            // Only these two modes set the mass, and any other mode leaves it unchanged.
            switch (massBehaviour.computeMode)
            {
                case MassBehaviourBase.ComputeMode.ValueIsDensity:
                    massBehaviour.mass.SetSphere(massBehaviour.value, radius);
                    break;
                case MassBehaviourBase.ComputeMode.ValueIsFinalMass:
                    massBehaviour.mass.SetSphereTotal(massBehaviour.value, radius);
                    break;
            }
        }
    }
}
