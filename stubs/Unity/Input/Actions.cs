// Stand-in for the Input System's actions, maps, assets and bindings (Unity is not on this machine): real behaviour over the device stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public struct InputBinding
    {
        public InputBinding(string path, string name = null)
        {
            this.path = path; this.name = name;
            isComposite = isPartOfComposite = false;
        }
        public string name { get; set; }
        public string path { get; set; }
        public string effectivePath => path; // the stand-in has no rebinding overrides
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }

    public sealed class InputAction
    {
        internal readonly List<InputBinding> _bindings = new List<InputBinding>();
        Vector3 _value;
        bool _pressed, _pressedFrame;

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name; this.type = type;
        }
        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => _bindings;
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, canceled;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputSystem.s_enabled.Add(this);
        }
        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            InputSystem.s_enabled.Remove(this);
            bool active = _value != Vector3.zero;
            _value = Vector3.zero; _pressed = _pressedFrame = false;
            if (active) Raise(canceled);
        }

        public T ReadValue<T>() where T : struct => InputSystem.Convert<T>(_value);
        public bool IsPressed() => _pressed;
        public bool WasPressedThisFrame() => _pressedFrame;

        // Called by InputSystem.Update for enabled actions: takes the new value, raises started / canceled.
        internal void Step()
        {
            Vector3 old = _value;
            bool wasPressed = _pressed;
            _value = Evaluate();
            float m = _value.magnitude, oldM = old.magnitude;
            _pressed = m >= InputSystem.PressPoint;
            _pressedFrame = _pressed && !wasPressed;
            if (type == InputActionType.PassThrough) return;
            if (oldM == 0 && m > 0) Raise(started);
            if (oldM > 0 && m == 0) Raise(canceled);
        }
        void Raise(Action<CallbackContext> e) => e?.Invoke(new CallbackContext(this));

        // The binding (or composite) with the largest actuation wins, as Unity resolves conflicts.
        Vector3 Evaluate()
        {
            Vector3 best = Vector3.zero;
            for (int i = 0; i < _bindings.Count; i++)
            {
                var b = _bindings[i];
                if (b.isPartOfComposite) continue;
                Vector3 v = b.isComposite ? Composite(i) : Read(b.path);
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }
        static Vector3 Read(string path) => InputSystem.Resolve(path)?.ReadVector() ?? Vector3.zero;

        Vector3 Composite(int i)
        {
            var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            for (int j = i + 1; j < _bindings.Count && _bindings[j].isPartOfComposite; j++)
            {
                var p = _bindings[j];
                float v = Read(p.path).x;
                string n = p.name ?? "";
                if (!parts.TryGetValue(n, out var o) || Math.Abs(v) > Math.Abs(o)) parts[n] = v;
            }
            string kind = InputSystem.Parse(_bindings[i].path, out var args).ToLowerInvariant();
            float P(string n) => parts.TryGetValue(n, out var v) ? v : 0;
            if (kind == "1daxis") return new Vector3(P("positive") - P("negative"), 0, 0);
            if (kind != "2dvector" && kind != "3dvector") return Vector3.zero;
            // mode (default 0): 2DVector 0 DigitalNormalized, 1 Digital, 2 Analog; 3DVector 0 Analog, 1 DigitalNormalized, 2 Digital.
            bool three = kind == "3dvector";
            int mode = args.TryGetValue("mode", out var s) && int.TryParse(s, out var md) ? md : 0;
            bool analog = three ? mode == 0 : mode == 2, normalize = three ? mode == 1 : mode == 0;
            float D(string n) { float v = P(n); return analog ? v : v >= InputSystem.PressPoint ? 1 : 0; }
            var r = new Vector3(D("right") - D("left"), D("up") - D("down"), three ? D("forward") - D("backward") : 0);
            return normalize ? r.normalized : r;
        }

        public readonly struct CallbackContext
        {
            internal CallbackContext(InputAction action) { this.action = action; }
            public InputAction action { get; }
            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }
    }

    public sealed class InputActionMap : IInputActionCollection2
    {
        readonly List<InputAction> _actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => _actions;
        public IEnumerable<InputBinding> bindings => _actions.SelectMany(a => a.bindings);
        public void Enable() { foreach (var a in _actions) a.Enable(); }
        public void Disable() { foreach (var a in _actions) a.Disable(); }
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            _actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException($"Cannot find action '{actionNameOrId}' in map '{name}'") : null);
        public bool Contains(InputAction action) => action != null && action.actionMap == this;
        public IEnumerator<InputAction> GetEnumerator() => _actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal InputAction Add(InputAction a) { a.actionMap = this; _actions.Add(a); return a; }
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        readonly List<InputActionMap> _maps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps => _maps;
        public IEnumerable<InputBinding> bindings => _maps.SelectMany(m => m.bindings);
        public void Enable() { foreach (var m in _maps) m.Enable(); }
        public void Disable() { foreach (var m in _maps) m.Disable(); }
        // An action name searched in every map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var a = _maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(x => x != null);
            return a ?? (throwIfNotFound ? throw new ArgumentException($"Cannot find action '{actionNameOrId}' in '{name}'") : null);
        }
        public bool Contains(InputAction action) => action?.actionMap != null && action.actionMap.asset == this;
        public IEnumerator<InputAction> GetEnumerator() => _maps.SelectMany(m => m.actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal InputActionMap Add(InputActionMap m) { m.asset = this; _maps.Add(m); return m; }
    }

    // Building assets in code, as Unity's InputActionSetupExtensions do.
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name) => asset.Add(new InputActionMap(name));
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default) =>
            map.Add(new InputAction(name, type));
        public static void AddBinding(this InputAction action, string path) =>
            action._bindings.Add(new InputBinding(path));
        // composite: "1DAxis", "2DVector", "3DVector", optionally with parameters, e.g. "2DVector(mode=2)".
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            action._bindings.Add(new InputBinding(composite, composite) { isComposite = true });
            return new CompositeSyntax(action);
        }
        public readonly struct CompositeSyntax
        {
            readonly InputAction _action;
            internal CompositeSyntax(InputAction action) { _action = action; }
            public CompositeSyntax With(string name, string binding)
            {
                _action._bindings.Add(new InputBinding(binding, name) { isPartOfComposite = true });
                return this;
            }
        }
    }
}
