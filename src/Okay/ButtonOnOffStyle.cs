/*
 * Stores a shared colour scheme for on/off buttons as an asset and applies it to UI graphics.
 * SetLightColor sets the colours at once, while the ChangeLightColor coroutine fades them over
 * time and must be run by the caller, for example with StartCoroutine. Both paths take their
 * target colours from the same on/off flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Okay
{
    [CreateAssetMenu]
    public class ButtonOnOffStyle : ScriptableObject
    {
        public Color backgroundColor = new Color(0.5f,0.5f,0.5f,1);
        public Color buttonColorON = new Color(0.7f,0.7f,0.7f,1);
        public Color buttonColorOFF = new Color(1,1,1,1);
        public Color lightColorON = new Color(0.5f,1,0.5f,1);
        /// <summary>
        /// The off light has the same RGB as the on light and only its alpha is 0, so the light
        /// fades out instead of changing hue.
        /// </summary>
        public Color lightColorOFF = new Color(0.5f,1,0.5f,0);
        public float lightColorTransitionTime = 0.2f;
        Color GetTargetButtonColor(bool isON) => isON ? buttonColorON : buttonColorOFF;
        Color GetTargetLightColor(bool isON) => isON ? lightColorON : lightColorOFF;

        public IEnumerator ChangeLightColor(Graphic button, Graphic light, bool isON)
        {
            float t = 0;

            Color startButtonColor = button.color;
            Color targetButtonColor = GetTargetButtonColor(isON);
            Color startLightColor = light.color;
            Color targetLightColor = GetTargetLightColor(isON);
            while (t < 1)
            {
                // Unscaled time keeps the fade running while Time.timeScale is 0. With the 0.2 s
                // default, t reaches 1 after about 0.2 s of frames. t can overshoot 1, but
                // Color.Lerp clamps it, so the last frame lands exactly on the target.
                t += Time.unscaledDeltaTime / lightColorTransitionTime;
                button.color = Color.Lerp(startButtonColor, targetButtonColor, t);
                light.color = Color.Lerp(startLightColor, targetLightColor, t);
                yield return null;
            }
        }

        public void SetBackgroundColor(Graphic background)
        {
            background.color = backgroundColor;
        }

        public void SetLightColor(Graphic button, Graphic light, bool isON)
        {
            button.color = GetTargetButtonColor(isON);
            light.color = GetTargetLightColor(isON);
        }
    }
}
