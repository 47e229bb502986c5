/*
 * ODECollision holds the contact results for one pair of ODE colliders and turns them into physics
 * responses. GenerateContactGeoms looks up a collide delegate on either collider, swapping the
 * pair if only the second one has a delegate, and the delegate fills an ODEContactGeomList backed
 * by a persistent NativeList. OnContactGeomsGenerated then either passes the deepest contact to a
 * trigger on either collider, or builds a pooled joint contact for each geometry and notifies both
 * rigidbodies. Native memory is allocated at construction and released by Dispose, which the
 * finalizers also call, so Set or CollideImmediate must assign both colliders before contacts are
 * generated.
 */
using System;
using System.Text;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

namespace Okay.Colliders
{
    // collision info of a pair of ODECollider object
    [System.Serializable]
    public class ODECollision
    {
        // colliders
        [SerializeField] 
        private ODECollider _col0;
        
        [SerializeField] 
        private ODECollider _col1;

        // contact geometries
        public ODEContactGeomList contactGeoms = new ODEContactGeomList();

        // surface parameter (optional overrite of _col arguments)
        public ODESurfaceParameters surfaceParameters = null;

        // _contactGeomsParallelArray includes all the contacts between collider pair while contactGeom stores results of collision between a pair of mesh coliders in same rigidbody
        private NativeList<ODEContactGeom> _contactGeomsParallelArray = new NativeList<ODEContactGeom>(Allocator.Persistent);

        // keys
        public NativeList<int> keys = new NativeList<int>(Allocator.Persistent);
        
        /// <summary>
        /// Sets the list's back-reference to this collision, and leaves immediate false until Set
        /// or CollideImmediate changes it.
        /// </summary>
        public ODECollision()
        {
            contactGeoms.immediate = false;
            contactGeoms.collision = this;
        }
        
        ~ODECollision()
        {
            Dispose();
        }
        
        /// <summary>
        /// The parallel buffer is released only inside the keys check, because both are created
        /// together in the field initializers. Nulling contactGeoms stops a second Dispose from
        /// releasing it again.
        /// </summary>
        public void Dispose()
        {
            if (keys.IsCreated)
            {
                keys.Dispose();
                
                Debug.Assert(_contactGeomsParallelArray.IsCreated);
                _contactGeomsParallelArray.Dispose();
            }
            
            if (contactGeoms != null)
            {
                contactGeoms.Dispose();
                contactGeoms = null;
            }
        }

        // set
        public void Set(ODECollider col0, ODECollider col1, bool immediate)
        {
            _col0 = col0;
            _col1 = col1;
            contactGeoms.immediate = immediate;
        }

        // clear
        public void Clear()
        {
            _col0 = null;
            _col1 = null;
            contactGeoms.Clear();
        }

        // generate contact points immediately
        public int CollideImmediate(ODECollider col0, ODECollider col1)
        {
            Set(col0, col1, true);
            // Drops geometries from any earlier pair so the list holds only this call's results;
            // Set has already made immediate true.
            contactGeoms.Clear();
            contactGeoms.immediate = true;
            return GenerateContactGeoms();
        }

        // adds contact points and surface information from collision of ODE colliders
        public int GenerateContactGeoms()
        {
            OkayLogger.LogVerbose(OkayLogger.LogType.Contacts, "GenerateContactGeoms");
            
            int contactCount = 0;
            // If neither collider has a delegate for the other, the count stays 0 and no contacts are
            // added.
            ODECollider.Collide collide = _col0.CollideDelegate(_col1);
            // The delegate appends geometries to contactGeoms and returns how many it produced.
            if (collide != null)
                contactCount = collide(_col0, _col1, contactGeoms);
            else
            {       
                // try swapping collider assuming delate setup for swapped colliders
                collide = _col1.CollideDelegate(_col0);
                if(collide != null)
                {       
                    // The swap puts the colliders in the order the second collider's delegate
                    // expects. It persists, so Col0, Col1 and SetupContact see the swapped pair
                    // afterwards.
                    InvertColliders();
                    contactCount = collide(_col0, _col1, contactGeoms);
                }
            }

            return contactCount;
        }


        // assuming _col0 and _col1 arguments are swapped, invert
        public void InvertColliders()
        {
            (_col0, _col1) = (_col1, _col0);
        }
        
        
        
        // setup contacts 
        private void SetupContact(ODEEngine odeEngine)
        {
            // setup contact surface
            ODESurfaceParameters surface = ODESurfaceParameters.Combine(_col0, _col1, surfaceParameters);
            
            // create multiple contacts 
            for (int i = 0; i < contactGeoms.Count; i++)
            {
                // Each geometry becomes its own contact joint, and all of them share the one
                // combined surface.
                ODEContactGeom contactGeom0 = contactGeoms[i];

                // body order handling
                (ODERigidbody body0, ODERigidbody body1, bool reverse) =
                    Joints.ODEContact.GetBodies(_col0.odeRigidbody, _col1.odeRigidbody);

                // create contact
                if(!body1) return;
                // The contact comes from body1's pool, so the body chosen by GetBodies decides
                // which pool is drawn from.
                Okay.Joints.ODEContact contact = body1.ContactPool.GetNextContact();
                contact.body0 = body0;
                contact.body1 = body1;
                contact.reverse = reverse;
                contact.contactGeom = contactGeom0;
                contact.contactInfo.surface = surface;
                contact.transform.position = contactGeom0.pos;
                // Aligns the contact transform's forward axis with the contact normal.
                contact.transform.forward = contactGeom0.normal;

                contact.AttachContact();
                odeEngine.numContacts++;
              
                
                // setup second friction direction
                if (_col0.frictionDirection2.IsValid())
                {
                    contact.contactInfo.fdir2 = _col0.frictionDirection2.GetAxis();
                }
                else if (_col1.frictionDirection2.IsValid())
                {
                    contact.contactInfo.fdir2 = _col1.frictionDirection2.GetAxis();
                }
                else
                {
                    contact.contactInfo.fdir2 = Vector3.zero;
                }
            }
        }
        
        public Vector3 RelativeVelocity
        {
            get
            {
                // This is col0's linear velocity minus col1's, and a missing rigidbody adds
                // nothing. For example, col0 moving at (2,0,0) against a collider with no
                // rigidbody gives (2,0,0).
                Vector3 relVel = Vector3.zero;
                if (_col0.odeRigidbody != null)
                    relVel += _col0.odeRigidbody.velocities.current.linear;
                if (_col1.odeRigidbody != null)
                    relVel -= _col1.odeRigidbody.velocities.current.linear;
                return relVel;
            }
        }

        /// <summary>
        /// Reads geoms[0] without checking, so the list must not be empty. Because the comparison
        /// is strict, ties keep the earlier entry: depths 0.1, 0.3, 0.3 return the second geometry.
        /// </summary>
        private ODEContactGeom FindDeepestContactGeom(ODEContactGeomList geoms)
        {
            ODEContactGeom maxDepthContact = geoms[0];
            for (int i = 1; i < geoms.Count; i++)
            {
                if (geoms[i].depth > maxDepthContact.depth)
                {
                    maxDepthContact = geoms[i];
                }
            }
            return maxDepthContact;
        }

        public void OnContactGeomsGenerated(ODEEngine odeEngine)
        {
            int contactGeomCount = contactGeoms.Count;

            Debug.Assert(contactGeomCount > 0); 
            // should curretly hold since OnContact() check it

            if (contactGeomCount > 0)
            {
                // If either collider has a trigger, the pair gets no contact joints and no
                // OnCollision calls. If both have one, each trigger is called with the same
                // deepest geometry.
                bool trigger = false; 

                // @@ currently, assuming only 1 trigger ODEObject can be contained
                if (_col0 && _col0.gameObject && _col0.OdeTrigger)
                {
                    _col0.OdeTrigger.OnTrigger(_col1, FindDeepestContactGeom(contactGeoms));
                    trigger = true;
                }
            
                if (_col1 && _col1.gameObject && _col1.OdeTrigger)
                {
                    _col1.OdeTrigger.OnTrigger(_col0, FindDeepestContactGeom(contactGeoms));
                    trigger = true;
                }
            
                if (trigger == false)
                { 
                    SetupContact(odeEngine);

                    if (_col0.odeRigidbody)
                        _col0.odeRigidbody.OnCollision(this);
                    if (_col1.odeRigidbody)
                        _col1.odeRigidbody.OnCollision(this);
                }
            }                       
        }
                
        // append all contact geometries to parallel collision
        // return _contactGeomsParallelArray
        public unsafe NativeArray<ODEContactGeom> GetContactGeomsParallelArray(int len)
        {
            // Clear followed by Resize with ClearMemory gives exactly len zeroed entries, and the
            // loop then sets each depth to 0 explicitly. The returned array shares the list's
            // memory, so it is only valid until the next call or Dispose.
            _contactGeomsParallelArray.Clear();
            _contactGeomsParallelArray.Resize(len,NativeArrayOptions.ClearMemory);
            
            ODEContactGeom* contactGeomsPtr =
                (ODEContactGeom* )_contactGeomsParallelArray.GetUnsafePtr();
            for (int i = 0; i < len; i++)
            {
                contactGeomsPtr[i].depth = 0.0f;
            }
            return _contactGeomsParallelArray.AsArray();
        }

        // get debug info
        internal void AppendDebugString(StringBuilder debugStringBuilder)
        {
            // Writes the collider names and then one line per contact geometry.
            debugStringBuilder.Append("Collision between ");
            debugStringBuilder.Append(_col0.name);
            debugStringBuilder.Append(" And ");
            debugStringBuilder.Append(_col1.name);
            debugStringBuilder.Append(":\n");

            for (int i=0;i<contactGeoms.Count;i++)
            {
                debugStringBuilder.AppendLine(contactGeoms[i].ToString());
            }

            debugStringBuilder.Append("\n");
        }

        public ODECollider Col0 => _col0;

        public ODECollider Col1 => _col1;
    }


    
/// <summary>
/// Wraps a persistent NativeList with an initial capacity of 4, plus a back-reference to its owning
/// collision and the flag that marks immediate collisions.
/// </summary>
public class ODEContactGeomList
{
    public NativeList<ODEContactGeom> list;
    public ODECollision collision;

    public bool immediate = false;

    public ODEContactGeomList() {
        // Before allocation the field is a default struct, so IsCreated reports false.
        Debug.Assert(!list.IsCreated);
        list = new NativeList<ODEContactGeom>(4, Allocator.Persistent);
    }
    
    ~ODEContactGeomList() {
        Dispose();
    }
    
    public void Dispose()
    {
        if (list.IsCreated)
        {
            list.Dispose();
        }

        // Clears the back-reference so the list no longer refers to its owning collision after
        // disposal.
        collision = null;
    }
    
    public void Add(ODEContactGeom contactGeom)
    {
        list.Add(contactGeom);
    }
    
    public void Clear()
    {
        list.Clear();
    }
    
    public int Count {
        get { return list.Length; }
    }
    
    public ODEContactGeom this[int index] 
    {
        // The element type is stored in a NativeList, so it is unmanaged, and get returns a copy.
        // Any change to an element must be written back through set.
        get { return list[index]; }
        set { list[index] = value; }
    }
}
}
