/*
 * While the DrawBodyMasses option is on, labels every active, non-kinematic body with its mass in
 * blue at its screen position. This covers both the ODE engine's rigidbodies and Unity
 * Rigidbodies.
 */
using UnityEngine;

namespace Okay.Demos
{
    public class DrawMasses : MonoSingleton<DrawMasses>
    {
        static void drawString(string text, Vector3 worldPos, Color color)
        {
            Color prev = GUI.color;
            GUI.color = color;

            Camera cam = Camera.main;
            Debug.Assert(cam);
            Vector3 screenPos = cam.WorldToScreenPoint(worldPos);
            GUISkin skin = GUI.skin;
            // This sets the label font size on the skin object GUI.skin returns, and the size is
            // not set back afterwards.
            skin.label.fontSize = 24;
            GUI.skin = skin;
            // Points behind the camera have a negative z and are skipped. The y flip converts
            // screen coordinates, which start at the bottom, into GUI coordinates, which start at
            // the top.
            if (screenPos.z > 0)
            {
                GUI.Label(new Rect(screenPos.x, Screen.height - screenPos.y, 100f, 100f), text);
            }
            GUI.color = prev;
        }
        private void OnGUI()
        {

            if (SavedOption.GetValue("DrawBodyMasses"))
            {
                foreach (var rb in ODEEngine.Instance.rigidbodies)
                {
                    if (rb.isActiveAndEnabled && !rb.isKinematic)
                    {
                        drawString(string.Format("{0:f01}", rb.Mass.mass), rb.transform.position, Color.blue);
                    }
                }
                var rbs = ObjectExtension.FindObjectsOfType<Rigidbody>();
                foreach (var rb in rbs)
                {
                    if (rb.gameObject.activeInHierarchy && !rb.isKinematic)
                    {
                        drawString(string.Format("{0:f01}", rb.mass), rb.transform.position, Color.blue);
                    }
                }
            }
        }
    }
}
