using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Okay
{
    /// <summary>
    /// A Binder&lt;T&gt; shown as the child "Slider" over [minValue, maxValue], with the member's
    /// name in the child "Name" and its value, written with format, in the child "Value".
    /// </summary>
    public abstract class BaseSliderWithBind<T> : Binder<T>
    {
        public T minValue;
        public T maxValue;
        public string format;

        protected abstract T ToT(float inValue);
        protected abstract float FromT(T inValue);
        protected abstract string GetDisplayValue();

        Slider Slider => transform.Find("Slider").GetComponent<Slider>();

        public override void OnValidate()
        {
            base.OnValidate();
            transform.Find("Name").GetComponent<TMP_Text>().text = GetDisplayName();
            Slider.minValue = FromT(minValue);
            Slider.maxValue = FromT(maxValue);
            RefreshUI();
        }

        void Start()
        {
            Slider.onValueChanged.AddListener(value => SetValue(ToT(value)));
        }

        public override void RefreshUI()
        {
            Slider.SetValueWithoutNotify(FromT(GetValue()));
            transform.Find("Value").GetComponent<TMP_Text>().text = GetDisplayValue();
        }
    }
}
