/*
 * ODE variant of the centre-of-gravity helper; any object carrying an ODETrigger counts as a
 * trigger.
 */
using System;
using Okay.Colliders;
using UnityEngine;

namespace Okay
{
    [Serializable]
    public class RigidbodyAtCogOde : RigidbodyAtCOGBase<ODERigidbody, ODECollider, MassBehaviourODE>
    {
        protected override bool IsTrigger(GameObject go)
        {
            return go.GetComponent<ODETrigger>();
        }
    }
}
