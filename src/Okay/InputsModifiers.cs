/*
 * Owns one ModifiersControls input-action set and exposes its two modifier actions, plus
 * pressed-state shortcuts, to other scripts through the singleton instance. The set is created in
 * Awake, then enabled and disabled along with this component.
 */
using Okay;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace Okay {
/// <summary>
/// Singleton providing the modifier controls.
/// Attach it to a GameObject in the scene.
/// </summary>
public class InputsModifiers: MonoSingleton<InputsModifiers> {

    private ModifiersControls _modifiersControls;

    protected override void Awake() {
        base.Awake();
        // This is created in Awake, before OnEnable runs, so Enable always has an instance to act
        // on.
        _modifiersControls = new ModifiersControls();
    }
    private void OnEnable() {
        _modifiersControls.Enable();
    }
    private void OnDisable() {
        _modifiersControls.Disable();
    }
    public UnityEngine.InputSystem.InputAction Modifier1 {
        get => _modifiersControls.modifiers._1;
    }
    public UnityEngine.InputSystem.InputAction Modifier2 {
        get => _modifiersControls.modifiers._2;
    }

    // shortcuts
    public bool Modifier1_Pressed { get => _modifiersControls.modifiers._1.IsPressed();}
    public bool Modifier2_Pressed { get => _modifiersControls.modifiers._2.IsPressed();}
}

} // namespace Okay
