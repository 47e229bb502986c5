/*
 * Keeps a reusable set of ODEContact components, each on its own GameObject with joint feedback
 * attached. The pool registers itself with ODEEngine while it is enabled. FixedStepBegin
 * soft-clears the pool and resets each pooled contact, and GetNextContact hands contacts out.
 * GetContactsCount reports how many pooled contacts touch a given body with usable feedback, and
 * Trim and OnDestroy shrink the pool.
 */
using Okay.Joints;
using UnityEngine;

namespace Okay
{
    public class ODEContactPool : MonoBehaviour
    {
        class Pool : OkayPool<ODEContact>
        {
            internal Transform parent;
            protected override ODEContact AddInstance()
            {
                // Names carry the current Count padded to three digits, so with Count at 3 the new
                // object is named "Contact 003".
                GameObject go = new GameObject("Contact " + Count.ToString("d03")) {transform = {parent = parent}};
                ODEContact contact = go.AddComponent<ODEContact>();
                // The contact count reads each contact's feedback state.
                contact.feedback = go.AddComponent<ODEJointFeedback>();
                return contact;
            }

            protected override void RemoveInstance(ODEContact contact)
            {
                // The Unity object truth check skips contacts whose objects have already been
                // destroyed, so Destroy is not called on them.
                if (contact)
                {
                    Destroy(contact.gameObject);
                }
            }
        }
        
        readonly Pool _pool = new Pool();

        public ODEContact GetNextContact() => _pool.GetNext();

        public void Trim() => _pool.Trim(1.5f);
        
        void OnValidate()
        {
            // AddInstance parents each new contact object under the transform stored here.
            _pool.parent = transform;
        }
        void OnDestroy()
        {
            // Trimming to 0 releases pooled contacts through RemoveInstance, which destroys their
            // GameObjects.
            _pool.Trim(0);
        }
        
        public void FixedStepBegin()
        {
            _pool.SoftClear();
            foreach (ODEContact c in _pool.Pool)
            {
                c.FixedStepBegin();
            }
        }

        internal int GetContactsCount(ODERigidbody inRigidBody)
        {
            int total = 0;
            for (int i = 0; i < _pool.Count; i++)
            {
                ODEContact c = _pool.Pool[i];
                // A contact counts if the body is either of its two bodies and its feedback state
                // is at least partly valid.
                if ((c.body0 == inRigidBody || c.body1 == inRigidBody) && c.feedback.GetState().IsPartlyValid)
                {
                    total++;
                }
            }
            return total;
        }
        
        void OnEnable()
        {
            Debug.Assert(ODEEngine.Instance, "ODEEngine.Instance is null", this);
            ODEEngine.Instance.RegisterContactPool(this);
        }
        void OnDisable()
        {
            // The Exists check avoids reaching the engine once it is gone. OnEnable instead
            // asserts that the engine is present.
            if (ODEEngine.Exists) ODEEngine.Instance.UnregisterContactPool(this);
        }
    }
}
