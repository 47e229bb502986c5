/*
 * Two concrete sliders built on BaseSliderWithBind, one for whole numbers and one for floats. Each
 * converts between the slider's float and its own value type. Each formats the shown value with
 * invariant culture, so decimals use a dot. OnValidate repairs an empty or inverted range and an
 * empty format before the base runs, and SetValue clamps values into the range before passing them
 * on.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Okay
{
    public class IntSliderWithBind : BaseSliderWithBind<int>
    {
        protected override int ToT(float inValue)
        {
            // Mathf.RoundToInt rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return Mathf.RoundToInt(inValue);
        }

        protected override float FromT(int inValue)
        {
            return inValue;
        }

        protected override string GetDisplayValue()
        {
            return GetValue().ToString(format, CultureInfo.InvariantCulture.NumberFormat);
        }

        public override void OnValidate()
        {
            // Equal bounds such as 5 and 5 also fail this test and reset the range to 0–100.
            if (!(minValue < maxValue))
            {
                minValue = 0;
                maxValue = 100;
            }

            if (string.IsNullOrEmpty(format))
            {
                format = "d";
            }

            base.OnValidate();
        }

        public override void SetValue(int inValue)
        {
            // For example, with a range of 0–100, a value of 150 reaches the base as 100.
            inValue = Mathf.Clamp(inValue, minValue, maxValue);
            base.SetValue(inValue);
        }
    }
    public class SliderWithBind : BaseSliderWithBind<float>
    {
        protected override float ToT(float inValue)
        {
            return inValue;
        }

        protected override float FromT(float inValue)
        {
            return inValue;
        }

        protected override string GetDisplayValue()
        {
            return GetValue().ToString(format, CultureInfo.InvariantCulture.NumberFormat);
        }

        public override void OnValidate()
        {
            if (minValue >= maxValue)
            {
                minValue = 0.0f;
                maxValue = 1.0f;
            }
            if (string.IsNullOrEmpty(format))
            {
                // f3 shows three decimals, so 0.5 displays as 0.500.
                format = "f3";
            }
            
            base.OnValidate();
        }

        public override void SetValue(float inValue)
        {
            inValue = Mathf.Clamp(inValue, minValue, maxValue);
            base.SetValue(inValue);
        }
    }
}
