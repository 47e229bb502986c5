/*
 * Treats the object as an infinite one-sided plane through its transform position, with its up
 * axis as the normal. The BoxCollider is used only as Unity's trigger volume. Spheres and boxes
 * are handled through CollideDelegate, and rays through a public method. Every test comes down to
 * points: a point below the plane gives one contact carrying the plane normal and its depth below
 * the plane.
 */
using UnityEngine;

namespace Okay.Colliders
{
    [RequireComponent(typeof(BoxCollider))]
    public class ODEPlaneCollider : ODECollider
    {
        public override string GetUserGuideText()
        {
            return base.GetUserGuideText() + "\n\n<b>ODE Plane Collider</b> is fully defined by the transform position (this point belongs to the plane) and up axis.";
        }

        public override void InitAfterResetScales()
        {
            base.InitAfterResetScales();
        }

        public override void Awake()
        {
            base.Awake();
            // Set after base Awake, which assigns the generic name; typeName is the string that
            // CollideDelegate implementations switch on.
            typeName = "ODEPlaneCollider";
        }

        /// <summary>
        /// The lambdas cast the first argument to the plane and the second to the matched type, so
        /// the plane must be passed first.
        /// </summary>
        public override Collide CollideDelegate(ODECollider other)
        {
            switch (other.typeName)
            {
                case "ODESphereCollider": return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEPlaneCollider)a).CollideWithSphere((ODESphereCollider)b, contactGeoms);
                case "ODEBoxCollider": return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEPlaneCollider)a).CollideWithBox((ODEBoxCollider)b, contactGeoms);
                default: break;
            }

            return null;
        }

        public int CollideWithRay(ODERayCollider ray, ODEContactGeomList contactGeoms)
        {
            return CollideWithRay(ray.GetRay(), contactGeoms);
        }

        /// <summary>
        /// GetDistanceToPoint is positive on the normal side, so the sign is flipped to give depth.
        /// Example: with the plane at y=0 facing up, a point at y=-0.02 gives a depth of 0.02, and
        /// a point exactly on the plane gives no contact.
        /// </summary>
        static int CollideWithPoint(Plane plane, Vector3 point, ODEContactGeomList contactGeoms)
        {
            int count = 0;

            float dist = -plane.GetDistanceToPoint(point);

            if (dist > 0.0f)
            {
                var newGeom = new ODEContactGeom();
                newGeom.pos = point;
                newGeom.normal = plane.normal;
                newGeom.depth = dist;
                contactGeoms.Add(newGeom);
                count++;
            }

            return count;
        }

        /// <summary>
        /// Only the two endpoints are tested, giving at most two contacts.
        /// </summary>
        private int CollideWithRay(ODERayCollider.ODERay ray, ODEContactGeomList contactGeoms)
        {
            int count = 0;

            Plane plane = GetPlane();

            count += CollideWithPoint(plane, ray.origin, contactGeoms);
            count += CollideWithPoint(plane, ray.end, contactGeoms);

            return count;
        }

        private int CollideWithSphere(ODESphereCollider sphere, ODEContactGeomList contactGeoms)
        {
            // Tests the sphere's lowest point along the plane normal. Example: centre at y=0.3
            // with radius 0.5 over a plane at y=0 gives a point at y=-0.2 and a depth of 0.2.
            Vector3 pos = sphere.transform.position - transform.up * sphere.radius;
            Plane plane = GetPlane();

            float dist = -plane.GetDistanceToPoint(pos);

            if (dist > 0.0f)
            {
                var newGeom = new ODEContactGeom();
                newGeom.pos = pos;
                newGeom.normal = plane.normal;
                newGeom.depth = dist;
                contactGeoms.Add(newGeom);
                return 1;
            }
            else
            {
                return 0;
            }
        }

        private int CollideWithBox(ODEBoxCollider box2, ODEContactGeomList contactGeoms)
        {
            int count = 0;

            Matrix4x4 boxToWorld = box2.transform.localToWorldMatrix;
            Plane plane = GetPlane();


            // distribute even contacts so we don't have to produce an exact solution, reduce shake a bit

            for (float z = -.5f; z < .5f + .1f; ++z)
            {
                for (float y = -.5f; y < .5f + .1f; ++y)
                {
                    for (float x = -.5f; x < .5f + .1f; ++x)
                    {
                        // Corners are taken from the transform position plus the box size along
                        // each matrix column, which includes the object's scale.
                        Vector3 pos =
                        box2.transform.position
                        + box2.size[0] * boxToWorld.GetColumn3(0) * x 		// With one sided collisions, layers < +- .5f are OK, too
                        + box2.size[1] * boxToWorld.GetColumn3(1) * y
                        + box2.size[2] * boxToWorld.GetColumn3(2) * z;

                        count += CollideWithPoint(plane, pos, contactGeoms);
                    }
                }
            }

            return count;
        }
    }
}
