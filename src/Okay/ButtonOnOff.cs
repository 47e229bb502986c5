using UnityEngine;
using UnityEngine.UI;

namespace Okay
{
    /// <summary>
    /// An on/off button drawn in a ButtonOnOffStyle: this object's Graphic is the background, the
    /// child "Button" and its "Light" fade to the on or off colours when the value changes.
    /// </summary>
    public class ButtonOnOff : BaseButtonOnOff
    {
        public ButtonOnOffStyle style;

        public override void RefreshUI()
        {
            Graphic button = transform.Find("Button").GetComponent<Graphic>();
            Graphic light = transform.Find("Button/Light").GetComponent<Graphic>();
            style.SetBackgroundColor(GetComponent<Graphic>());
            if (isActiveAndEnabled)
                StartCoroutine(style.ChangeLightColor(button, light, GetValue()));
            else
                style.SetLightColor(button, light, GetValue());
        }
    }
}
