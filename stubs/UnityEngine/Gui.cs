// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUIStyle, Event), recorded by GuiStandIn.
namespace UnityEngine
{
    public enum EventType { MouseUp = 1, KeyDown = 4, Repaint = 7, Layout = 8, Used = 12 }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold }

    public enum TextClipping { Overflow, Clip }

    // The event an OnGUI pass handles; null outside the passes, as in Unity.
    public sealed class Event
    {
        internal Event(EventType type, KeyCode keyCode)
        {
            this.type = type;
            this.keyCode = keyCode;
        }

        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }

        // Marks the event as handled: later handlers see EventType.Used.
        public void Use() => type = EventType.Used;
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.white;

        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public sealed class GUIStyle
    {
        internal GUIStyle(int fontSize)
        {
            this.fontSize = fontSize;
            normal = new GUIStyleState();
            hover = new GUIStyleState();
            onNormal = new GUIStyleState();
        }

        // A copy whose states are copies too, so changing one style leaves the other as it was.
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            onNormal = other.onNormal.Copy();
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public GUIStyleState onNormal { get; set; }
    }

    // The default look, built once.
    public sealed class GUISkin
    {
        internal GUISkin()
        {
        }

        public GUIStyle label { get; } = new GUIStyle(12) { wordWrap = true };
        public GUIStyle button { get; } = new GUIStyle(12) { alignment = TextAnchor.MiddleCenter };
        public GUIStyle window { get; } = new GUIStyle(12) { alignment = TextAnchor.UpperCenter };
    }

    // A layout size hint; the stand-in lays nothing out, so it carries nothing.
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin defaultSkin;

        public static GUISkin skin => defaultSkin ??= new GUISkin();
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text, GUIStyle style) =>
            GuiStandIn.Record(GuiKind.Label, text, style);

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        // Draws the title, then the contents at once; the rect comes back as given (no dragging here).
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            GuiStandIn.Record(GuiKind.WindowTitle, text, style);
            func(id);
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption();

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) =>
            GuiStandIn.Record(GuiKind.Label, text, style);

        // True once, in the pass that delivers a click the host asked for.
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) =>
            GuiStandIn.Button(text, style);

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            GuiStandIn.Slider(value, leftValue, rightValue);

        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical()
        {
        }

        public static void EndVertical()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }
    }
}
