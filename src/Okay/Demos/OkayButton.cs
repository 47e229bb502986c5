/*
 * Tracks whether a UI element is held by adding pointer down, up and exit handlers to its
 * EventTrigger at Start. Other code polls Pressed, as HandController does to block grabs.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Okay.Demos
{
    [RequireComponent(typeof(EventTrigger))]
    public class OkayButton : MonoBehaviour
    {
        [SerializeField]
        bool pressed = false;

        void Start()
        {
            EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
            var pointerDown = new EventTrigger.Entry();
            pointerDown.eventID = EventTriggerType.PointerDown;
            trigger.triggers.Add(pointerDown);
            pointerDown.callback.AddListener((eventData) => Press(true));
            var pointerUp = new EventTrigger.Entry();
            pointerUp.eventID = EventTriggerType.PointerUp;
            trigger.triggers.Add(pointerUp);
            pointerUp.callback.AddListener((eventData) => Press(false));
            var pointerLeaving = new EventTrigger.Entry();
            pointerLeaving.eventID = EventTriggerType.PointerExit;
            trigger.triggers.Add(pointerLeaving);
            // Leaving the element also releases it, so dragging off it does not leave Pressed
            // stuck on true.
            pointerLeaving.callback.AddListener((eventData) => Press(false));
        }
        
        void Press(bool value)
        {
            pressed = value;
        }

        public bool Pressed => pressed;
    }
}
