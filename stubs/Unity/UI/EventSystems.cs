// Stand-in for UnityEngine.EventSystems (Unity is not on this machine): no pointer raycasts; the host calls EventTrigger.OnPointerDown etc.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public enum EventTriggerType { PointerExit, PointerDown, PointerUp, PointerClick }

    // Host: trigger.OnPointerDown(new PointerEventData(null)) runs the entries for PointerDown, and so on.
    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        [NonSerialized] List<Entry> _triggers;
        public List<Entry> triggers { get => _triggers ??= new List<Entry>(); set => _triggers = value; }
        void Execute(EventTriggerType id, BaseEventData data) { foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data); }
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
    }
}
