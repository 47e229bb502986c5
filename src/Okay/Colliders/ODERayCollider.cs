using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace Okay.Colliders
{
    [RequireComponent(typeof(BoxCollider))]
    public class ODERayCollider : ODECollider
    {
        public float length = 10;

        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();

            var resetScale = gameObject.GetComponent<ODEResetScale>();
            if (resetScale)
            {
                // Rescales the ray length by the object's world z scale, so a length of 10 with a
                // z scale of 2 becomes 20. Runs on every call, so repeated calls compound the
                // scale.
                length *= resetScale.WorldScale.z;
            }

            // Change LineRenderer to match the length.
            var lineRenderer = gameObject.GetComponent<LineRenderer>();
            if (lineRenderer)
            {
                // The line renderer is drawn in local space from the origin along +z, which
                // matches the ray pointing along transform.forward.
                lineRenderer.useWorldSpace = false; // change to local space.
                lineRenderer.positionCount = 2;
                lineRenderer.SetPosition(0, new Vector3(0, 0, 0));
                lineRenderer.SetPosition(1, new Vector3(0, 0, length));
            }
        }

        public override void Awake()
        {
            base.Awake();
            typeName = "ODERayCollider";
        }

        /// <summary>
        /// Picks the pair routine by the other collider's typeName string. Unlisted types get null,
        /// meaning this collider has no routine for that pair.
        /// </summary>
        public override Collide CollideDelegate(ODECollider other)
        {
            switch (other.typeName)
            {
                case "ODEBoxCollider": 
                    return (first, second, contactGeoms) => dCollideRayBox((ODERayCollider)first, (ODEBoxCollider)second, contactGeoms);
                case "ODEPlaneCollider": 
                    return (first, second, contactGeoms) => dCollideRayPlane((ODERayCollider)first, (ODEPlaneCollider)second, contactGeoms);
                case "ODESphereCollider": 
                    return (first, second, contactGeoms) => dCollideRaySphere((ODERayCollider)first, (ODESphereCollider)second, contactGeoms);
            }
            return null;
        }

        public ODERay GetRay()
        {
            // The end point is origin + forward * length. This assumes transform.forward has unit
            // length.
            return new ODERay(transform.position, transform.position + transform.forward * length);
        }

        public void GetRay(out Ray ray, out float len)
        {
            ray = new Ray(transform.position, transform.forward);
            len = length;
        }

        [Serializable]
        public struct ODERay
        {
            public ODERay(Vector3 origin, Vector3 end)
            {
                this.origin = origin;
                this.end = end;
            }
            public Vector3 origin;
            public Vector3 end;

            public Vector3 this[int index] => index == 0 ? origin : end;
        }

        // Point p (3), Direction vector d (3) (normalized), box (x,y,z)
        // A point is calculated as p + alpha*d, with the result measuring in meters.
        // return 1 and add a contact, if the ray hits the box within (0..length)
        // return 0, if no intersection.
        static int dCollideRayBox(ODERayCollider ray, ODEBoxCollider box, ODEContactGeomList contactGeoms)
        {
            var R = box.transform.localToWorldMatrix;

            // Moves the ray origin and direction into the box's local frame. Multiplying by the
            // transpose is the inverse of a pure rotation, so box scale in the matrix is not
            // undone here.
            var p = Matrix4x4Extension.MultiplyVectorByTranspose(R, ray.transform.position - box.transform.position);
            var v = Matrix4x4Extension.MultiplyVectorByTranspose(R, ray.transform.forward);

            var s = new Vector3();
            for (int i = 0; i < 3; i++)
            {
                // Mirrors each axis so the local direction is non-negative. s records the flip so
                // the contact normal can be restored to the real side afterwards.
                if (v[i] < 0)
                {
                    p[i] = -p[i];
                    v[i] = -v[i];
                    s[i] = 1;
                }
                else s[i] = -1;
            }

            Vector3 t = box.size * 0.5f;

            // bail if the ray points away from the box or has no direction
            if ((p.x < -t.x && v.x <= 0) || p.x > t.x ||
                (p.y < -t.y && v.y <= 0) || p.y > t.y ||
                (p.z < -t.z && v.z <= 0) || p.z > t.z ||
                (v.x == 0 && v.y == 0 && v.z == 0))
            {
                return 0;
            }

            // find the point on the line given by
            //   (x - p[0]) / vx = (y - p[1]) / vy = (z - p[2]) / vz
            // that equals a side plane.
            // the smallest side line is the ray-box intersection.

            // find the smallest and largest line
            float slmin = Single.MinValue; // largest smallest line (line with the last intersect with any box border)
            // slmin is the latest entry across all slabs and slmax is the earliest exit. A hit
            // needs slmin <= slmax.
            float slmax = Single.MaxValue; // smallest largest line (line with the first intersect with any box border)
            int slmins = 0;
            int slmaxs = 0;

            for (var i = 0; i < 3; i++)
            {
                // if x is zero, no intersection, because the ray is parallel.
                if (v[i] != 0)
                {
                    // left/bottom/back
                    var sl = (-t[i] - p[i]) / v[i];
                    if (sl > slmin)
                    {
                        slmin = sl;
                        slmins = i;
                    }

                    // right/top/front
                    sl = (t[i] - p[i]) / v[i];
                    if (sl < slmax)
                    {
                        slmax = sl;
                        slmaxs = i;
                    }
                }
            }

            // if the line with the last intersect(slmin) has a bigger number than the line with the first intersect(slmax) 
            // then no intersection is possible
            if (slmin > slmax) return 0;

            float beta;
            int side;
            // If the origin is outside the box, the entry distance is used. If the origin is
            // inside (slmin < 0), the exit distance is used instead.
            if (slmin >= 0)
            {
                beta = slmin;
                side = slmins;
            }
            else
            {
                beta = slmax;
                side = slmaxs;
            }

            // Only hits within [0, length] count. Depth is the part of the ray past the hit:
            // length 10 hitting at 3 gives depth 7.
            if (beta < 0 || beta > ray.length) return 0;

            var pContact = new ODEContactGeom();
            pContact.pos = ray.transform.position + beta * ray.transform.forward;

            // Flips the face axis by the mirror sign so the normal points against the side that
            // was hit.
            pContact.normal = -Matrix4x4Extension.GetColumn3(R, side) * s[side];
            pContact.depth = ray.length - beta;

            contactGeoms.Add(pContact);
            return 1;
        }


        static int dCollideRayPlane(ODERayCollider ray, ODEPlaneCollider planeCollider, ODEContactGeomList contactGeoms)
        {
            var plane = planeCollider.GetPlane();
            var k = -plane.distance - Vector3.Dot(plane.normal, ray.transform.position);
            // k > 0 means the ray origin lies on the negative side of the plane. The normal is
            // flipped so it points back toward the origin's side.
            var normalSign = k > 0 ? -1f : 1f;
            var s = Vector3.Dot(plane.normal, ray.transform.forward);
            // A ray parallel to the plane has no single hit, so it reports no contact.
            if (s == 0) return 0;

            var beta = k / s;
            if (beta < 0 || beta > ray.length) return 0;

            var pContact = new ODEContactGeom();
            pContact.pos = ray.transform.position + beta * ray.transform.forward;

            pContact.normal = -normalSign * plane.normal;
            pContact.depth = ray.length - beta;

            contactGeoms.Add(pContact);
            return 1;
        }


        /// <summary>
        /// Solves |o + t*d - c|^2 = r^2 with a unit d: t = -v ± sqrt(v² - c). c &lt; 0 means the
        /// origin is inside the sphere. A nonzero mode with the origin outside takes only the far
        /// root.
        /// </summary>
        static int ray_sphere_helper(ODERayCollider ray, Vector3 sphere_pos, float radius, ODEContactGeomList contactGeoms, int mode)
        {
            // Figure out the distance of the ray contact.
            Vector3 fromCentre = ray.transform.position - sphere_pos;
            var v = Vector3.Dot(fromCentre, ray.transform.forward);
            var c = Vector3.Dot(fromCentre, fromCentre) - radius * radius;

            var delta = v * v - c;

            // No intersection.
            if (delta < 0)
                return 0;

            delta = Mathf.Sqrt(delta);


            float beta;
            if (mode != 0 && c >= 0)
            {
                beta = -v + delta;
                if (beta < 0) return 0;
            }
            else
            {
                // Tries the near root first. When it is behind the origin, the far root is used,
                // which covers a ray starting inside the sphere.
                beta = -v - delta;
                if (beta < 0)
                {
                    beta = -v + delta;
                    if (beta < 0) return 0;
                }
            }

            if (beta > ray.length) return 0;


            var pContact = new ODEContactGeom();
            pContact.pos = ray.transform.position + beta * ray.transform.forward;

            // The normal is flipped when the ray starts inside the sphere or mode is nonzero.
            var normalTwistSign = c < 0 || mode != 0 ? -1 : 1;
            pContact.normal = -(normalTwistSign * (pContact.pos - sphere_pos)).normalized;
            pContact.depth = ray.length - beta;

            contactGeoms.Add(pContact);
            return 1;
        }

        int dCollideRaySphere(ODERayCollider ray, ODESphereCollider sphere, ODEContactGeomList contactGeoms)
        {
            return ray_sphere_helper(ray, sphere.transform.position, sphere.radius, contactGeoms, 0);
        }


        public override Bounds GetBounds(Matrix4x4 worldToTriMesh, Vector3 inverseWorldScale)
        {
            var c = Collider as BoxCollider;
            Debug.Assert(c);
            // Resizes the BoxCollider to a 1x1xlength box starting at the origin, so the base
            // bounds cover the whole ray.
            c.center = new Vector3(0, 0, length * 0.5f);
            c.size = new Vector3(1, 1, length);
            return base.GetBounds(worldToTriMesh, inverseWorldScale);
        }
    }
}
