// Stand-in for UnityEngine.Gizmos and the immediate-mode GUI (GUI, GUISkin, GUIStyle) (Unity is not on this machine): they hold their values and draw nothing (GUI keeps the last pass's labels).
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; set; } = new GUISkin();
        // The labels of the last OnGUI pass (the host clears them before each pass).
        internal static readonly System.Collections.Generic.List<string> s_labels = new System.Collections.Generic.List<string>();
        public static void Label(Rect position, string text) => s_labels.Add(text);
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public sealed class GUIStyle
    {
        public int fontSize { get; set; }
    }
}
