/*
 * Reports sleeping from the nearest Rigidbody on this object or a parent, looked up once after the
 * base Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Okay
{
    public class ShowSleepingPhysX : ShowSleepingBase
    {
        Rigidbody _rb;

        public override void Start()
        {
            base.Start();
            _rb = gameObject.GetComponentInParent<Rigidbody>();
            Debug.Assert(_rb, this);
        }

        protected override bool IsSleeping() { return _rb.IsSleeping(); }
    }
}
