/*
 * Turns per-step trigger contacts into enter, stay and exit events. OnTrigger queues each reported
 * contact. FixedUpdate matches every queued collider against the previous step's list, firing stay
 * for a match and enter otherwise. It then fires exit for previous colliders no longer reported
 * and makes this step's list the previous one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using Okay.Colliders;

namespace Okay
{
    public class ODETrigger : MonoBehaviour
    {
        [Serializable]
        public class ODETriggerEvent : UnityEvent<ODECollider, ODEContactGeom>
        {

        }

        public ODETriggerEvent onTriggerEnterEvent = new ODETriggerEvent();
        public ODETriggerEvent onTriggerStayEvent = new ODETriggerEvent();
        public ODETriggerEvent onTriggerExitEvent = new ODETriggerEvent();


        struct TriggerInfo
        {
            public ODECollider collider;
            public ODEContactGeom contactGeom;
            /// <summary>
            /// This lets the default TriggerInfo, which List.Find returns when nothing matches, be
            /// told apart from a real entry.
            /// </summary>
            public bool valid;
        }
        readonly private List<TriggerInfo> _triggerWith = new List<TriggerInfo>();
        readonly private List<TriggerInfo> _previousTriggerWith = new List<TriggerInfo>();

        internal void OnTrigger(ODECollider collider_, ODEContactGeom contactGeom)
        {
            _triggerWith.Add(new TriggerInfo { collider = collider_, contactGeom = contactGeom, valid = true });
        }

        void FixedUpdate()
        {
            foreach (var triggerInfo in _triggerWith)
            {
                var previous = _previousTriggerWith.Find(q => q.collider == triggerInfo.collider);
                if (previous.valid)
                {
                    onTriggerStayEvent.Invoke(triggerInfo.collider, triggerInfo.contactGeom);
                    // Removing the match leaves only the colliders missing from this step, and
                    // those receive exit below.
                    _previousTriggerWith.Remove(previous);
                }
                else
                {
                    onTriggerEnterEvent.Invoke(triggerInfo.collider, triggerInfo.contactGeom);
                }
            }

            foreach (var triggerInfo in _previousTriggerWith)
            {
                onTriggerExitEvent.Invoke(triggerInfo.collider, triggerInfo.contactGeom);
            }

            _previousTriggerWith.Clear();
            _previousTriggerWith.AddRange(_triggerWith);
            _triggerWith.Clear();
        }
    }
}
