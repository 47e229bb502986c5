// Stand-in for UnityEngine.UI (Unity is not on this machine): the components hold their values; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Image : Graphic { }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    // The host presses a button with button.onClick.Invoke().
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [NonSerialized] ButtonClickedEvent _onClick;
        public ButtonClickedEvent onClick { get => _onClick ??= new ButtonClickedEvent(); set => _onClick = value; }
    }

    // value stays within [minValue, maxValue]; a change calls onValueChanged.
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1, m_Value;
        [NonSerialized] SliderEvent _onValueChanged;
        public SliderEvent onValueChanged { get => _onValueChanged ??= new SliderEvent(); set => _onValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float v, bool notify = true)
        {
            // Unity's Slider also rounds the clamped value when its wholeNumbers is set; this stub
            // has no wholeNumbers, so a fraction always stays.
            v = Math.Clamp(v, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class GridLayoutGroup : MonoBehaviour { }
}
