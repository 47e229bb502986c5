// The input wrappers. Unity generates such classes from .inputactions assets; these build their
// asset, maps, actions and bindings in code. README.md lists the bindings.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// What every generated wrapper has: its asset, and the collection calls forwarded to it.
/// </summary>
public abstract class InputControls : IInputActionCollection2
{
    /// <summary>
    /// Each wrapper creates its own asset when it is constructed, and its subclass constructor adds
    /// the wrapper's map to it. Every subclass here adds exactly one map, so two wrappers never
    /// share actions, even when their maps have the same name.
    /// </summary>
    public InputActionAsset asset { get; } = ScriptableObject.CreateInstance<InputActionAsset>();

    /// <summary>
    /// These members pass straight through to the asset. A wrapper can therefore be used wherever
    /// the Input System expects an action collection, for searching, enumerating or testing
    /// membership.
    /// </summary>
    public IEnumerable<InputBinding> bindings => asset.bindings;
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => asset.FindAction(actionNameOrId, throwIfNotFound);
    public bool Contains(InputAction action) => asset.Contains(action);
    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    /// <summary>
    /// Enable and Disable act on the whole asset, which means every action of the wrapper's single
    /// map at once.
    /// </summary>
    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();

    /// <summary>
    /// Adds one plain binding per path, in the given order, and any of them drives the action. For
    /// example, "back" gets backspace and the gamepad's select button. With no paths, the action
    /// has no bindings.
    /// </summary>
    protected static InputAction Action(InputActionMap map, string name, InputActionType type, params string[] paths)
    {
        var action = map.AddAction(name, type);
        foreach (var path in paths) action.AddBinding(path);
        return action;
    }

    /// <summary>A float from key pairs: each pair is a 1DAxis composite (negative, positive).</summary>
    protected static InputAction Axis(InputActionMap map, string name, params string[] negativePositive)
    {
        var action = map.AddAction(name, InputActionType.Value);
        // Reads the paths two at a time as (negative, positive), and a path left over at the end
        // is ignored. For example, four paths give two composites, (q, e) and (leftShoulder,
        // rightShoulder), while three paths would give only the first composite.
        for (int i = 0; i + 1 < negativePositive.Length; i += 2)
            action.AddCompositeBinding("1DAxis").With("negative", negativePositive[i]).With("positive", negativePositive[i + 1]);
        return action;
    }

    /// <summary>A Vector2 from a stick and four keys (up, down, left, right).</summary>
    protected static InputAction Vector(InputActionMap map, string name, string stick, string up, string down, string left, string right)
    {
        // The stick is a plain binding, and the four keys form a 2DVector composite next to it, so
        // either source feeds the same Vector2 value.
        var action = Action(map, name, InputActionType.Value, stick);
        action.AddCompositeBinding("2DVector").With("up", up).With("down", down).With("left", left).With("right", right);
        return action;
    }
}

public class BackStartControls : InputControls
{
    public readonly BackstartActions backstart;
    /// <summary>
    /// Adds the map named "backstart" to this wrapper's asset and builds its action inside it. The
    /// nested constructor is internal, so only this assembly creates the action sets.
    /// </summary>
    public BackStartControls() => backstart = new BackstartActions(asset.AddActionMap("backstart"));

    public sealed class BackstartActions
    {
        public readonly InputAction back;
        internal BackstartActions(InputActionMap m) => back = Action(m, "back", InputActionType.Button, "<Keyboard>/backspace", "<Gamepad>/select");
    }
}

public class DropStuffControls : InputControls
{
    public readonly DropActions drop;
    public DropStuffControls() => drop = new DropActions(asset.AddActionMap("drop"));

    public sealed class DropActions
    {
        public readonly InputAction defaultShape, box, sphere, capsule, compound, torus, sphereU;
        internal DropActions(InputActionMap m)
        {
            // Space, or the gamepad's south button, drops the default shape. Keys 1 to 6 pick a
            // shape, and only the first four of these also have a face button; compound, torus and
            // sphereU are keyboard only.
            defaultShape = Action(m, "defaultShape", InputActionType.Button, "<Keyboard>/space", "<Gamepad>/buttonSouth");
            box = Action(m, "box", InputActionType.Button, "<Keyboard>/1", "<Gamepad>/buttonWest");
            sphere = Action(m, "sphere", InputActionType.Button, "<Keyboard>/2", "<Gamepad>/buttonNorth");
            capsule = Action(m, "capsule", InputActionType.Button, "<Keyboard>/3", "<Gamepad>/buttonEast");
            compound = Action(m, "compound", InputActionType.Button, "<Keyboard>/4");
            torus = Action(m, "torus", InputActionType.Button, "<Keyboard>/5");
            sphereU = Action(m, "sphereU", InputActionType.Button, "<Keyboard>/6");
        }
    }
}

public class HandControls : InputControls
{
    public readonly GrabActions grab;
    public HandControls() => grab = new GrabActions(asset.AddActionMap("grab"));

    public sealed class GrabActions
    {
        public readonly InputAction withMouse, withGamepad, mousePosition;
        internal GrabActions(InputActionMap m)
        {
            // The left mouse button and the right trigger are separate actions, so a caller can
            // tell which device started the grab.
            withMouse = Action(m, "withMouse", InputActionType.Button, "<Mouse>/leftButton");
            withGamepad = Action(m, "withGamepad", InputActionType.Button, "<Gamepad>/rightTrigger");
            // As a PassThrough action, mousePosition reports each change of the pointer position
            // instead of going through press or release handling.
            mousePosition = Action(m, "mousePosition", InputActionType.PassThrough, "<Mouse>/position");
        }
    }
}

public class CameraControls : InputControls
{
    public readonly ControlsActions controls;
    public CameraControls() => controls = new ControlsActions(asset.AddActionMap("controls"));

    public sealed class ControlsActions
    {
        public readonly InputAction mouseDelta, mouseRotate, mouseTranslate, rotate, translate, elevate;
        internal ControlsActions(InputActionMap m)
        {
            // Analog parts: x and y are the mouse motion in pixels, z the wheel.
            mouseDelta = m.AddAction("mouseDelta", InputActionType.Value);
            // Only the right, up and forward parts are bound, so the left, down and backward parts
            // add nothing. x follows the mouse's horizontal delta, y its vertical delta, and z the
            // wheel.
            mouseDelta.AddCompositeBinding("3DVector").With("right", "<Mouse>/delta/x").With("up", "<Mouse>/delta/y").With("forward", "<Mouse>/scroll/y");
            mouseRotate = Action(m, "mouseRotate", InputActionType.Button, "<Mouse>/rightButton");
            mouseTranslate = Action(m, "mouseTranslate", InputActionType.Button, "<Mouse>/middleButton");
            // rotate is driven by the right stick or by I/K/J/L, and translate by the left stick
            // or by W/S/A/D, in the order up, down, left, right.
            rotate = Vector(m, "rotate", "<Gamepad>/rightStick", "<Keyboard>/i", "<Keyboard>/k", "<Keyboard>/j", "<Keyboard>/l");
            translate = Vector(m, "translate", "<Gamepad>/leftStick", "<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d");
            // Builds two 1DAxis composites: Q lowers and E raises, and the left shoulder lowers
            // and the right shoulder raises.
            elevate = Axis(m, "elevate", "<Keyboard>/q", "<Keyboard>/e", "<Gamepad>/leftShoulder", "<Gamepad>/rightShoulder");
        }
    }
}

public class VehicleControls : InputControls
{
    public readonly VehicleActions vehicle;
    public VehicleControls() => vehicle = new VehicleActions(asset.AddActionMap("vehicle"));

    public sealed class VehicleActions
    {
        public readonly InputAction accelerate, turn;
        internal VehicleActions(InputActionMap m)
        {
            // The down arrow and the left trigger are the negative sides, and the up arrow and the
            // right trigger the positive ones. Holding the up arrow therefore gives +1, and a
            // fully pulled left trigger gives -1.
            accelerate = Axis(m, "accelerate", "<Keyboard>/downArrow", "<Keyboard>/upArrow", "<Gamepad>/leftTrigger", "<Gamepad>/rightTrigger");
            turn = Axis(m, "turn", "<Keyboard>/leftArrow", "<Keyboard>/rightArrow");
            // The stick's x is added as a plain binding after the arrow composite, so its -1 to 1
            // range drives the same float as the arrows.
            turn.AddBinding("<Gamepad>/leftStick/x");
        }
    }
}

public class ModifiersControls : InputControls
{
    public readonly ModifiersActions modifiers;
    public ModifiersControls() => modifiers = new ModifiersActions(asset.AddActionMap("modifiers"));

    public sealed class ModifiersActions
    {
        public readonly InputAction _1, _2;
        internal ModifiersActions(InputActionMap m)
        {
            // The actions are named "1" and "2", and their fields carry an underscore because a C#
            // identifier cannot start with a digit. Each action is bound to a keyboard modifier or
            // to a stick press.
            _1 = Action(m, "1", InputActionType.Button, "<Keyboard>/shift", "<Gamepad>/leftStickPress");
            _2 = Action(m, "2", InputActionType.Button, "<Keyboard>/ctrl", "<Gamepad>/rightStickPress");
        }
    }
}

public class BikerControls : InputControls
{
    public readonly BikerActions biker;
    public BikerControls() => biker = new BikerActions(asset.AddActionMap("biker"));

    public sealed class BikerActions
    {
        public readonly InputAction position;
        internal BikerActions(InputActionMap m)
        {
            // x leans left to right, y crouches to stands, z moves back to front.
            position = m.AddAction("position", InputActionType.Value);
            // Six keys form three axes: A and D give x, F and R give y, and S and W give z.
            position.AddCompositeBinding("3DVector").With("left", "<Keyboard>/a").With("right", "<Keyboard>/d")
                .With("down", "<Keyboard>/f").With("up", "<Keyboard>/r").With("backward", "<Keyboard>/s").With("forward", "<Keyboard>/w");
        }
    }
}

public class VehicleCameraControls : InputControls
{
    public readonly ControlsActions controls;
    /// <summary>
    /// This uses the same map name, "controls", as CameraControls. Since each wrapper owns a
    /// separate asset, the two maps do not collide.
    /// </summary>
    public VehicleCameraControls() => controls = new ControlsActions(asset.AddActionMap("controls"));

    public sealed class ControlsActions
    {
        public readonly InputAction cameraLeft, cameraRight;
        internal ControlsActions(InputActionMap m)
        {
            cameraLeft = Action(m, "cameraLeft", InputActionType.Button, "<Keyboard>/z", "<Gamepad>/dpad/left");
            cameraRight = Action(m, "cameraRight", InputActionType.Button, "<Keyboard>/x", "<Gamepad>/dpad/right");
        }
    }
}

namespace Okay
{
    /// <summary>
    /// Each method calls the Input System method whose name matches it without the trailing U, and
    /// adds nothing to it.
    /// </summary>
    public static class InputActionExtension
    {
        /// <summary>The Input System's WasPressedThisFrame: the action went past its press point this frame.</summary>
        public static bool WasPressedThisFrameU(this InputAction action) => action.WasPressedThisFrame();

        /// <summary>The Input System's IsPressed: the action is past its press point.</summary>
        public static bool IsPressedU(this InputAction action) => action.IsPressed();
    }
}
