/*
 * Lets a derived collider act as a set of equal spheres at positions it supplies, by moving one
 * hidden ODESphereCollider child to each position in turn. CollideDelegate prefers the other
 * collider's own sphere routine, whose contacts are flipped back to this collider's point of view,
 * and otherwise uses the sphere's routine against the other. For each position, contacts go into a
 * collision obtained from ODEEngine.GetNextCollision for the same pair and are then appended to
 * the caller's list. Start must have created the working sphere before any delegate is requested.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Okay.Colliders
{
    // This is the result of an experiment to improve collider interactions
    // using serveral collider components with helper spheres. When assigned
    // to a sphere, these will help to "come around the corners"

    public abstract class ODEMultiSphereCollider : ODECollider
    {
        /// <summary>
        /// Disabled right after creation, so it is not registered with the engine and serves only
        /// as a movable probe.
        /// </summary>
        private ODESphereCollider workingSphere = null;

        /// <summary>
        /// Positions are used directly as world positions, both for the probe and for the gizmos.
        /// </summary>
        protected abstract IEnumerable<Vector3> GetWorkingSpherePositions();
        protected abstract float GetWorkingSphereRadius();

        private void Start()
        {
            var go = new GameObject("WorkingSphere");
            go.transform.parent = transform;
            workingSphere = go.AddComponent<ODESphereCollider>();
            workingSphere.enabled = false;
        }

        /// <summary>
        /// Here the other collider is the first argument of its own routine, so its normals point
        /// the opposite way from this collider's role and are negated. The radius is set once and
        /// the probe is moved before each test.
        /// </summary>
        private int CollideOtherWithSpheres(ODECollider other, ODEContactGeomList contactGeoms)
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.Contacts, "CollideOtherWithSpheres " + other.name, this);
            // since spheres can rotate, but will still set off their collision delegates, we can just ignore the rotation

            ODECollider.Collide collide = other.CollideDelegate(workingSphere);

            Debug.Assert(collide != null);


            workingSphere.radius = GetWorkingSphereRadius();

            int count = 0;	// counted contacts

            foreach (var spherePosition in GetWorkingSpherePositions())
            {
                workingSphere.transform.position = spherePosition;

                // Each position gets a separate collision, so its contacts can be adjusted before
                // they join the caller's list.
                var collision = ODEEngine.Instance.GetNextCollision(contactGeoms.collision.Col0, contactGeoms.collision.Col1, true);

                collide(other, workingSphere, collision.contactGeoms);

                for (int j = 0; j < collision.contactGeoms.Count; ++j)
                {
                    var newGeom = collision.contactGeoms[j];
                    // contact normal must be inverted
                    newGeom.normal = -newGeom.normal;
                    // working sphere result also need to be added
                    contactGeoms.Add(newGeom);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The sphere is the first argument here, which matches this collider's role, so normals
        /// are kept as they are.
        /// </summary>
        private int SpheresCollideWithOther(ODECollider other, ODEContactGeomList contactGeoms)
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.Contacts, "SpheresCollideWithOther " + other.name, this);

            ODECollider.Collide collide = workingSphere.CollideDelegate(other);

            Debug.Assert(collide != null);


            workingSphere.radius = GetWorkingSphereRadius();

            int count = 0;	// counted contacts

            foreach (var spherePosition in GetWorkingSpherePositions())
            {
                workingSphere.transform.position = spherePosition;

                var collision = ODEEngine.Instance.GetNextCollision(contactGeoms.collision.Col0, contactGeoms.collision.Col1, true);

                collide(workingSphere, other, collision.contactGeoms);

                for (int j = 0; j < collision.contactGeoms.Count; ++j)
                {
                    contactGeoms.Add(collision.contactGeoms[j]);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The returned lambdas cast their first argument to ODEMultiSphereCollider, so this
        /// collider must be passed first. Returns null when neither side handles spheres.
        /// </summary>
        public override Collide CollideDelegate(ODECollider other)
        {
            if (other.CollideDelegate(workingSphere) != null)
                return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEMultiSphereCollider)a).CollideOtherWithSpheres(b, contactGeoms);

            if (workingSphere.CollideDelegate(other) != null)
                return (ODECollider a, ODECollider b, ODEContactGeomList contactGeoms) => ((ODEMultiSphereCollider)a).SpheresCollideWithOther(b, contactGeoms);

            return null;
        }

        void OnDrawGizmosSelected()
        {
            // When selected in the editor, draws every working sphere position with the shared
            // radius.
            foreach (var position in GetWorkingSpherePositions())
            {
                Gizmos.DrawWireSphere(position, GetWorkingSphereRadius());
            }
        }
    }
}
