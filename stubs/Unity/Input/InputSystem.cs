// Stand-in for UnityEngine.InputSystem.InputSystem, .UI and .OnScreen (Unity is not on this machine): latches device state per frame, resolves binding paths, runs the actions.
using System;
using System.Collections.Generic;
using System.Globalization;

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

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var d = new T();
            s_devices.Add(d); d.MakeCurrent(); s_paths.Clear();
            return d;
        }

        // "<Keyboard>/a", "<Mouse>/scroll/y", "<Gamepad>/leftStick": null (reads 0) when the device or control is missing.
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (s_paths.TryGetValue(path, out var c)) return c;
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            string device = parts.Length > 0 ? parts[0].Trim('<', '>').ToLowerInvariant() : "";
            c = device == "keyboard" ? Keyboard.current : device == "mouse" || device == "pointer" ? Mouse.current : device == "gamepad" ? Gamepad.current : (InputControl)null;
            for (int i = 1; i < parts.Length && c != null; i++) c = c.Child(parts[i]);
            return s_paths[path] = c;
        }

        // "name(key=value,...)" as composites and processors are written.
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

        // Processors: invert, invertVector2/3 (invertX/Y/Z), scale(factor), scaleVector2/3 (x, y, z), clamp(min, max), normalizeVector2/3.
        internal static Vector3 Process(string list, Vector3 v)
        {
            if (string.IsNullOrEmpty(list)) return v;
            foreach (var item in list.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string n = Parse(item, out var a).ToLowerInvariant();
                float F(string k, float d) => a.TryGetValue(k, out var s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : d;
                bool B(string k) => !a.TryGetValue(k, out var s) || s == "true" || s == "1";
                if (n == "invert") v.x = -v.x;
                else if (n.StartsWith("invertvector")) v = new Vector3(B("invertX") ? -v.x : v.x, B("invertY") ? -v.y : v.y, B("invertZ") ? -v.z : v.z);
                else if (n == "scale") v.x *= F("factor", 1);
                else if (n.StartsWith("scalevector")) v = new Vector3(v.x * F("x", 1), v.y * F("y", 1), v.z * F("z", 1));
                else if (n == "clamp") v.x = Math.Clamp(v.x, F("min", 0), F("max", 0));
                else if (n.StartsWith("normalizevector")) v = v.normalized;
            }
            return v;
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
