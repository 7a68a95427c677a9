// Stand-in for the Unity engine: legacy input, fed by the host program, with per-frame edges.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        CapsLock = 301, RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> wanted = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly List<KeyCode> taps = new List<KeyCode>();
        private static Vector2 wantedMouseDelta;

        public static Vector2 mouseDelta { get; private set; }

        // Host side: the state the next frame will see. A tap is down this frame and up the next.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) wanted.Add(key); else wanted.Remove(key);
        }
        public static void Tap(KeyCode key) => taps.Add(key);
        public static void MoveMouse(Vector2 delta) => wantedMouseDelta += delta;

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (var k in new List<KeyCode>(held))
                if (!wanted.Contains(k)) held.Remove(k);
            foreach (var k in wanted)
                if (held.Add(k)) down.Add(k);
            foreach (var k in taps)
                if (held.Add(k)) down.Add(k);
            foreach (var k in taps) wanted.Remove(k);
            taps.Clear();
            mouseDelta = wantedMouseDelta;
            wantedMouseDelta = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// The cursor starts hidden and Locked in this stub; in Unity it starts visible and
        /// unlocked (CursorLockMode.None).
        /// </summary>
        public static bool visible { get; set; }
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, Russian = 30, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public static class Application
    {
        /// <summary>
        /// In this stub the value defaults to English and the host can set it; in Unity the
        /// property is read-only and reports the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Only logs the address in this stub; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Open URL: " + url);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        // The host prints what is logged here.
        public static Action<LogType, string> Printed = (type, text) => Console.WriteLine("[Unity " + type + "] " + text);

        public static void Log(object message) => Printed(LogType.Log, message?.ToString());
        public static void LogException(Exception exception) => Printed(LogType.Exception, exception.ToString());
    }
}
