using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Okay {
/// <summary>
/// A binder<bool> with an On/Off display and toggle button.
/// </summary>
public abstract class BaseButtonOnOff : Binder<bool> {

    public override void OnValidate() {
        base.OnValidate();
        // Throws if the child "Button/Text (TMP)" or its text component is missing.
        TextMeshProUGUI text = transform.Find("Button/Text (TMP)").GetComponent<TextMeshProUGUI>();
        text.text = GetDisplayName();
        RefreshUI();
    }

    void Start() {
        Button button = transform.Find("Button").GetComponent<Button>();
        button.onClick.AddListener(OnButtonClick);
    }

    /// <summary>
    /// Clicking always flips the bound value, whatever its current state.
    /// </summary>
    void OnButtonClick() {
        SetValue(! GetValue());
    }
}

} // namespace Okay
