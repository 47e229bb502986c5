// Stand-in for UnityEngine.InputSystem.InputSystem, .UI and .OnScreen (Unity is not on this machine): latches device state per frame, resolves binding paths, runs the actions.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        internal const float PressPoint = 0.5f;
        internal static readonly List<InputAction> s_enabled = new List<InputAction>();
        static readonly List<InputDevice> s_devices = new List<InputDevice> { Keyboard.current, Mouse.current };
        static readonly Dictionary<string, InputControl> s_paths = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        // Host: once per frame before the scripts (Host.Frame does it): what the host set becomes this frame's state.
        public static void Update()
        {
            foreach (var d in s_devices) d.Latch();
            foreach (var a in s_enabled.ToArray()) if (a.enabled) a.Step();
        }

        // "<Keyboard>/a", "<Mouse>/scroll/y": null (reads 0) when the device or control is missing.
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (s_paths.TryGetValue(path, out var c)) return c;
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            string device = parts.Length > 0 ? parts[0].Trim('<', '>').ToLowerInvariant() : "";
            c = device == "keyboard" ? Keyboard.current : device == "mouse" ? Mouse.current : (InputControl)null;
            for (int i = 1; i < parts.Length && c != null; i++) c = c.Child(parts[i]);
            return s_paths[path] = c;
        }

        // "name(key=value,...)" as composites are written.
        internal static string Parse(string s, out Dictionary<string, string> args)
        {
            args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            s = s ?? "";
            int open = s.IndexOf('(');
            if (open < 0) return s.Trim();
            foreach (var kv in s.Substring(open + 1).TrimEnd(')', ' ').Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = kv.IndexOf('=');
                if (eq > 0) args[kv.Substring(0, eq).Trim()] = kv.Substring(eq + 1).Trim();
            }
            return s.Substring(0, open).Trim();
        }

        // ReadValue<T> for float (x), Vector2 (x, y) and Vector3, whatever the control gave.
        internal static T Convert<T>(Vector3 v) where T : struct
        {
            if (typeof(T) == typeof(float)) return (T)(object)v.x;
            if (typeof(T) == typeof(Vector2)) return (T)(object)new Vector2(v.x, v.y);
            if (typeof(T) == typeof(Vector3)) return (T)(object)v;
            throw new InvalidOperationException("Cannot read a value of type " + typeof(T).Name + " from an action");
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Imported by InputsModifiers; nothing of it is used.
    public class InputSystemUIInputModule : MonoBehaviour { }
}

namespace UnityEngine.InputSystem.OnScreen
{
    // Imported by BikeCamera; nothing of it is used.
    public class OnScreenButton : MonoBehaviour { }
}
