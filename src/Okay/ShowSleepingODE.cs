/*
 * Reports sleeping from the nearest ODERigidbody on this object or a parent, found once at Start.
 */
using UnityEngine;

namespace Okay
{
    public class ShowSleepingODE : ShowSleepingBase, IHasUserGuideText
    {
        ODERigidbody _rb;

        public override void Start()
        {
            base.Start();
            _rb = gameObject.GetComponentInParent<ODERigidbody>();
            Debug.Assert(_rb);
        }

        protected override bool IsSleeping() { return _rb.IsSleeping(); }
    }
}
