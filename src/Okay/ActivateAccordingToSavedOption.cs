/*
 * Every frame, shows or hides the assigned GameObject to match the saved boolean option named by
 * optionName.
 */
using UnityEngine;

namespace Okay {
public class ActivateAccordingToSavedOption : MonoBehaviour {

    public string optionName = "DrawBodyMasses";
    public GameObject go;

    void Update()
    {
        if (go) {
            go.SetActive(Demos.SavedOption.GetValue(optionName));
        }
    }
}

} // namespace Okay
