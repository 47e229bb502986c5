// Stand-in for the Input System's devices and controls (Unity is not on this machine): the host sets their state, InputSystem.Update latches it.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        readonly Dictionary<string, InputControl> _children = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        public InputDevice device { get; internal set; }
        internal abstract Vector3 ReadVector();
        internal T Add<T>(string childName, T c) where T : InputControl
        {
            c.device = device ?? this as InputDevice;
            _children[childName] = c;
            if (c is AxisControl a) c.device.state.Add(a);
            c.Attached();
            return c;
        }
        internal virtual void Attached() { }
        internal virtual InputControl Child(string childName) => _children.TryGetValue(childName, out var c) ? c : null;
    }

    public abstract class InputDevice : InputControl
    {
        internal readonly List<AxisControl> state = new List<AxisControl>();
        internal virtual void Latch() { foreach (var c in state) c.Latch(); }
        internal override Vector3 ReadVector() => Vector3.zero;
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Always this one keyboard here; in the Input System, Keyboard.current is null until a
        /// keyboard has been added.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        readonly KeyControl[] _keys;
        readonly ButtonControl[] _combined;
        public Keyboard()
        {
            var keys = (Key[])Enum.GetValues(typeof(Key));
            _keys = new KeyControl[keys.Length];
            foreach (var k in keys)
            {
                if (k == Key.None) continue;
                string n = k.ToString();
                n = n.StartsWith("Digit") ? n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
                _keys[(int)k] = Add(n, new KeyControl());
            }
            // Only shift and ctrl are combined here; the Input System's keyboard also has an alt
            // control and the shiftKey, ctrlKey and altKey properties.
            _combined = new[] { Add("shift", new ButtonControl()), Add("ctrl", new ButtonControl()) };
        }
        public KeyControl this[Key key] => key > Key.None && (int)key < _keys.Length ? _keys[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));
        internal override void Latch()
        {
            Combine(0, Key.LeftShift, Key.RightShift); Combine(1, Key.LeftCtrl, Key.RightCtrl);
            base.Latch();
        }
        void Combine(int i, Key a, Key b) => _combined[i].next = Math.Max(this[a].next, this[b].next);
        // Host: presses or releases a key from the next InputSystem.Update on.
        public void SetKey(Key key, bool pressed) => this[key].next = pressed ? 1 : 0;
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// Always this one mouse here; in the Input System, Mouse.current is null until a mouse has
        /// been added.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        /// <summary>
        /// The Input System's mouse also has backButton, forwardButton and clickCount, which are
        /// absent here.
        /// </summary>
        public Mouse()
        {
            position = Add("position", new Vector2Control()); delta = Add("delta", new Vector2Control());
            scroll = Add("scroll", new Vector2Control());
            leftButton = Add("leftButton", new ButtonControl()); rightButton = Add("rightButton", new ButtonControl());
            middleButton = Add("middleButton", new ButtonControl());
        }
        internal override void Latch()
        {
            base.Latch();
            delta.x.next = delta.y.next = scroll.x.next = scroll.y.next = 0;
        }
        // Host: position stays until set again; delta and scroll apply to the next InputSystem.Update only.
        public void SetPosition(Vector2 p) { position.x.next = p.x; position.y.next = p.y; }
        public void SetDelta(Vector2 d) { delta.x.next = d.x; delta.y.next = d.y; }
        public void SetButton(int button, bool pressed) => (button == 0 ? leftButton : button == 1 ? rightButton : middleButton).next = pressed ? 1 : 0;
    }

    /// <summary>
    /// Unlike the Input System's Key enum, this one ends at F12, without the OEM keys and others.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl
    {
        internal float next, now, before;
        internal void Latch() { before = now; now = next; }
        internal virtual float Previous => before;
        public float ReadValue() => now;
        internal override Vector3 ReadVector() => new Vector3(ReadValue(), 0, 0);
    }

    public class ButtonControl : AxisControl
    {
        public bool isPressed => ReadValue() >= InputSystem.PressPoint;
        public bool wasPressedThisFrame => isPressed && Previous < InputSystem.PressPoint;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl
    {
        public AxisControl x { get; private set; }
        public AxisControl y { get; private set; }
        internal override void Attached()
        {
            x = Add("x", new AxisControl()); y = Add("y", new AxisControl());
        }
        public Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());
        internal override Vector3 ReadVector() => ReadValue();
    }
}
