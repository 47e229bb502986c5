using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Okay
{
    /// <summary>
    /// Walks a transform hierarchy for mass behaviours and colliders, summing them into one mass
    /// and moving components so the rigidbody sits at the centre of gravity.
    /// </summary>
    [Serializable]
    public abstract class RigidbodyAtCOGBase<RB, CO, MA>
        where RB : Component // [ODERigidbody, Rigidbody].
        where CO : Component // [ODECollider, Collider].
        where MA : MassBehaviourBase // [MassBehaviourODE, MassBehaviourPhysX].
    {
        protected abstract bool IsTrigger(GameObject go);

        /// <summary>
        /// Depth-first: the root is always visited even if it carries a rigidbody, while any deeper
        /// node with its own rigidbody cuts off that whole subtree, since its masses belong to that
        /// body.
        /// </summary>
        void addMass(Transform t, List<MA> masses, bool addMassIfRBFound)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                // Even if we want to add masses from [child] Rigidbodies,
                // ignore masses from inactive GameObjects.
                return;
            }

            // Only the first call passes true, so the root's own rigidbody never stops the walk.
            if (!addMassIfRBFound)
            {
                var rb = t.gameObject.GetComponent<RB>();
                if (rb)
                {
                    // We found a [child] [ODERigidbody, Rigidbody], and this is NOT the 1st step of recursion,
                    // which means this [child] [ODERigidbody,  Rigidbody] should NOT be included.
                    return;
                }
            }

            var massHere = t.gameObject.GetComponent<MA>();
            if (massHere)
            {
                masses.Add(massHere);
            }

            // Children of a node with no mass behaviour are still visited, so masses on
            // grandchildren are found.
            for (int i = 0; i < t.childCount; i++)
            {
                addMass(t.GetChild(i), masses, false);
            }
        }

        /// <summary>
        /// Returns an empty array when the root is inactive in hierarchy.
        /// </summary>
        public MA[] GetMasses(Transform t)
        {
            var masses = new List<MA>();
            addMass(t, masses, true);
            return masses.ToArray();
        }

        void addCollider(Transform t, List<CO> colliders, bool addColliderIfRBFound, bool includeTriggers)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                // Even if we want to add colliders from [child] Rigidbodies,
                // ignore colliders from inactive GameObjects.
                return;
            }

            if (!addColliderIfRBFound)
            {
                var rb = t.gameObject.GetComponent<RB>();
                if (rb)
                {
                    // We found a [child] [ODERigidbody, Rigidbody], and this is NOT the 1st step of recursion,
                    // which means this [child] [ODERigidbody,  Rigidbody] should NOT be included.
                    return;
                }
            }

            // A trigger node is skipped together with all its children, not only its own collider.
            if (!includeTriggers && IsTrigger(t.gameObject))
            {
                return;
            }

            var colliderHere = t.gameObject.GetComponent<CO>();
            if (colliderHere)
            {
                colliders.Add(colliderHere);
            }

            for (int i = 0; i < t.childCount; i++)
            {
                addCollider(t.GetChild(i), colliders, false, includeTriggers);
            }
        }

        public CO[] GetColliders(Transform t, bool includeTriggers = false)
        {
            var colliders = new List<CO>();
            addCollider(t, colliders, true, includeTriggers);
            return colliders.ToArray();
        }

        /**
         * Editing components at runtime in Awake() instead than editing components at edit time,
         * to avoid conflict between the wording in Unity inspector, and the actual final result.
         */
        public void MoveComponents(Transform t)
        {
            var massBehaviour = t.GetComponent<MA>();

            // Only colliders whose GameObject also holds a mass behaviour count here, and triggers
            // are excluded.
            if (massFromAttachedMassBehaviours)
            {
                var colliders = new List<CO>(GetColliders(t, false).Where(c => c.gameObject.GetComponent<MA>()));
                var myCollider = colliders.Find((c) => c.transform == t);
                if (myCollider)
                {
                    // Components are moved only when the root holds such a collider and either its
                    // centre of gravity is off the origin or other colliders share the body; a
                    // single collider already at the origin needs no move.
                    if (!massBehaviour.Mass.cog.IsExactlyZero() || colliders.Count > 1)
                    {
                        // Throws a null reference if the root has no MA, since massBehaviour is
                        // read without a check.
                        GameObjectMoveComponents.MoveComponents(t.gameObject, ComponentTypesToCopy(), ComponentTypesToRemove());
                    }
                }
            }
            else
            {
                // Here, we don't care if some components are missing as in massFromAttachedMassBehaviours==true.
                var myCollider = t.GetComponent<CO>();
                if (myCollider)
                {
                    // In manual mode the move depends only on the entered mass's centre of
                    // gravity.
                    if (!mass.cog.IsExactlyZero())
                    {
                        GameObjectMoveComponents.MoveComponents(t.gameObject, ComponentTypesToCopy(), ComponentTypesToRemove());
                    }
                }
            }
        }

        public void SumMasses(Transform t)
        {
            if (massFromAttachedMassBehaviours)
            {
                // https://en.wikipedia.org/wiki/Second_moment_of_area#Composite_bodies

                var masses = GetMasses(t);
                Debug.Assert(masses.Length > 0);

                // The summed mass is rebuilt from zero on every call, so earlier values in the
                // mass field are lost.
                mass = new ODEMass();
                foreach (var m in masses)
                {
                    Debug.Assert(m, this);

                    var mInRBFrame = new ODEMass();
                    mInRBFrame.Set(m.Mass);
                    Debug.Assert(mInRBFrame.IsValid());

                    // Each mass is rotated into world orientation, then translated by its offset
                    // from the root, so all parts share one frame before adding.
                    mInRBFrame.Rotate(m.transform.localToWorldMatrix);
                    Debug.Assert(mInRBFrame.IsValid());

                    mInRBFrame.Translate(m.transform.position - t.position);
                    Debug.Assert(mInRBFrame.IsValid());

                    mass.Add(mInRBFrame);
                    Debug.Assert(mass.IsValid());
                }

                // The true flag is passed only when the mass was summed from children; the manual
                // path passes false.
                t.RepositionAtCOG(mass, true);
                Debug.Assert(mass.IsValid());
            }
            else
            {
                t.RepositionAtCOG(mass, false);
                Debug.Assert(mass.IsValid());
            }

            // Even with asserts stripped, an invalid mass falls back to a box of the given total
            // mass and unit size so the body still gets usable values.
            if (!mass.IsValid())
            {
                Debug.LogError("Mass is not valid.", t);
                mass.SetBoxTotal(0.8888f, Vector3.one);
            }
        }

        public virtual List<Type> ComponentTypesToCopy()
        {
            var result = new List<Type>
            {
                // In order to be moved (and not copied), a component must be included
                // in ComponentTypesToCopy() AND in ComponentTypesToRemove().
                // Any component which is not included in ComponentTypesToCopy() (and not included in ComponentTypesToRemove() neither)
                // will not be copied, and will stay where it was before (most likely on "parent")
                typeof(Transform),
                typeof(ODEResetScale),

                typeof(Collider),
                typeof(Rigidbody),
                typeof(Colliders.ODECollider),

                // Mass behaviours.
                typeof(MassBehaviourODE),
                typeof(MassBehaviourPhysX),

                // This is just for colour coding, so is not necessary.
                typeof(ShowSleepingBase),

                // Meshes and materials for visual representation.
                typeof(MeshFilter),
                typeof(MeshRenderer),

                typeof(ODEScaleMesh),
            };
            // The rigidbody type of this engine is dropped from both lists so it stays on the root
            // and is never moved.
            result.Remove(typeof(RB));
            return result;
        }

        public virtual List<Type> ComponentTypesToRemove()
        {
            var result = new List<Type>
            {
                typeof(ShowSleepingBase),

                typeof(MassBehaviourODE),
                typeof(MassBehaviourPhysX),
                typeof(Colliders.ODECollider),

                typeof(Rigidbody),
                typeof(Collider),

                typeof(ODEScaleMesh),
                typeof(MeshRenderer),
                typeof(MeshFilter),
            };
            // Kept in step with ComponentTypesToCopy(); moving a type needs it in both lists.
            result.Remove(typeof(RB));
            return result;
        }

        [Tooltip("Mass from attached MassBehaviours ?\nRecommended value: true")]
        public bool massFromAttachedMassBehaviours = true;

        /// <summary>
        /// The path names the field as seen from the owner, so the owner's field must be named
        /// rbAtCog for the inspector condition to resolve.
        /// </summary>
        [RequiresCondition("rbAtCog.massFromAttachedMassBehaviours", false)]
        public ODEMass mass = new ODEMass();
    }
}
