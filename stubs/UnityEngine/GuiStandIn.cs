// Stand-in for the Unity engine: the IMGUI event passes, driven per frame, with what they drew and the host's clicks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum GuiKind { Label, Button, WindowTitle, Slider }

    // One thing drawn in a Repaint pass. A slider's text is "#index value [min..max]".
    public readonly struct GuiItem
    {
        public GuiItem(GuiKind kind, string text, Color color)
        {
            Kind = kind;
            Text = text;
            Color = color;
        }

        public GuiKind Kind { get; }
        public string Text { get; }
        public Color Color { get; }

        public override string ToString() => Kind + ": " + Text;
    }

    // What the host sees and does on the IMGUI side: the last frame's drawing, clicks, slider drags, key presses.
    public static class GuiStandIn
    {
        // A click (Text set) or a slider drag (Slider >= 0) waiting for the next frame.
        private sealed class Pending
        {
            public string Text;
            public string Target;
            public int Slider = -1;
            public float Value;
            public bool Done;
        }

        private static readonly List<KeyCode> keys = new List<KeyCode>();
        private static readonly List<Pending> actions = new List<Pending>();
        private static readonly List<string> scanned = new List<string>();
        private static List<GuiItem> building = new List<GuiItem>();
        private static List<GuiItem> drawn = new List<GuiItem>();
        private static Pending acting;
        private static int sliders;

        private static readonly Regex Tags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        // Told when a click or a slider drag found nothing to act on.
        public static Action<string> Dropped = message => Console.WriteLine("[gui] " + message);

        // What the last frame's Repaint pass drew, in order.
        public static IReadOnlyList<GuiItem> Drawn => drawn;

        public static void Install() => EngineLoop.GuiPass = RunFrame;

        // Next frame, the first button with exactly this text (else the first containing it) is clicked.
        public static void Click(string text) => actions.Add(new Pending { Text = text });

        // Next frame, the index-th horizontal slider (from 0, in drawing order) is dragged to this value.
        public static void SetSlider(int index, float value) => actions.Add(new Pending { Slider = index, Value = value });

        // Next frame, OnGUI gets a KeyDown event for this key before Layout and Repaint.
        public static void KeyDown(KeyCode key) => keys.Add(key);

        // The text without rich-text tags.
        public static string Plain(string text) => text == null ? null : Tags.Replace(text, "");

        // The frame's passes: queued keys; for each click or drag, Layout (to find the button) then
        // a MouseUp pass that delivers it; then Layout and Repaint, which is recorded.
        private static void RunFrame(Action<EventType> runAll)
        {
            try
            {
                foreach (var key in keys)
                    Pass(runAll, EventType.KeyDown, key);
                keys.Clear();
                var todo = actions.ToArray();
                actions.Clear();
                foreach (var a in todo)
                {
                    Pass(runAll, EventType.Layout, KeyCode.None);
                    if (a.Text != null)
                    {
                        a.Target = scanned.Find(t => t == a.Text) ?? scanned.Find(t => t != null && t.Contains(a.Text));
                        if (a.Target == null)
                        {
                            Dropped?.Invoke("click \"" + a.Text + "\": no such button on screen");
                            continue;
                        }
                    }
                    acting = a;
                    Pass(runAll, EventType.MouseUp, KeyCode.None);
                    acting = null;
                    if (!a.Done)
                        Dropped?.Invoke(a.Text != null ? "click \"" + a.Text + "\": the button went away"
                            : "slider #" + a.Slider + ": no such slider on screen");
                }
                Pass(runAll, EventType.Layout, KeyCode.None);
                building = new List<GuiItem>();
                Pass(runAll, EventType.Repaint, KeyCode.None);
                drawn = building;
            }
            finally
            {
                acting = null;
                Event.current = null;
            }
        }

        private static void Pass(Action<EventType> runAll, EventType type, KeyCode key)
        {
            Event.current = new Event(type, key);
            GUI.color = Color.white;
            sliders = 0;
            if (type == EventType.Layout)
                scanned.Clear();
            runAll(type);
        }

        private static bool Is(EventType type) => Event.current != null && Event.current.type == type;

        // Drawn colour: GUI.color tinting the style's text colour.
        internal static void Record(GuiKind kind, string text, GUIStyle style)
        {
            if (!Is(EventType.Repaint))
                return;
            Color c = GUI.color, t = style != null ? style.normal.textColor : Color.white;
            building.Add(new GuiItem(kind, text ?? "", new Color(c.r * t.r, c.g * t.g, c.b * t.b, c.a * t.a)));
        }

        internal static bool Button(string text, GUIStyle style)
        {
            Record(GuiKind.Button, text, style);
            if (Is(EventType.Layout))
                scanned.Add(text);
            if (!Is(EventType.MouseUp) || acting == null || acting.Done || acting.Target != text)
                return false;
            acting.Done = true;
            return true;
        }

        internal static float Slider(float value, float left, float right)
        {
            int index = sliders++;
            if (Is(EventType.Repaint))
                building.Add(new GuiItem(GuiKind.Slider, "#" + index + " " + Num(value) + " [" + Num(left) + ".." + Num(right) + "]", GUI.color));
            if (!Is(EventType.MouseUp) || acting == null || acting.Done || acting.Slider != index)
                return value;
            acting.Done = true;
            return Mathf.Clamp(acting.Value, Math.Min(left, right), Math.Max(left, right));
        }

        private static string Num(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
