/*
 * PhysX variant of the centre-of-gravity helper; an object is a trigger when its first Collider
 * has isTrigger set.
 */
using System;
using UnityEngine;

namespace Okay
{
    [Serializable]
    public class RigidbodyAtCogPhysX : RigidbodyAtCOGBase<Rigidbody, Collider, MassBehaviourPhysX>
    {
        protected override bool IsTrigger(GameObject go)
        {
            return go.GetComponent<Collider>() && go.GetComponent<Collider>().isTrigger;
        }
    }
}
