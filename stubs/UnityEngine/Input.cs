// Stand-in for the Unity engine: Input (state set by the host or a test) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand, LeftCommand,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> now = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
        static readonly HashSet<string> heldButtons = new HashSet<string>();
        static HashSet<string> buttonsNow = new HashSet<string>(), buttonsBefore = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool held) { if (held) Input.held.Add(key); else Input.held.Remove(key); }
        public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }
        public static void SetButton(string buttonName, bool held) { if (held) heldButtons.Add(buttonName); else heldButtons.Remove(buttonName); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void BeginFrame()
        {
            before = now;
            now = new HashSet<KeyCode>(held);
            buttonsBefore = buttonsNow;
            buttonsNow = new HashSet<string>(heldButtons);
        }

        internal static void Clear()
        {
            held.Clear(); now.Clear(); before.Clear(); heldButtons.Clear(); buttonsNow.Clear(); buttonsBefore.Clear(); axes.Clear();
            mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) { return now.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return now.Contains(key) && !before.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !now.Contains(key) && before.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        /// <summary>
        /// A button name that was never set gives false in this stub, unlike Unity, which throws an
        /// ArgumentException for a button that is not set up in the input settings.
        /// </summary>
        public static bool GetButton(string buttonName) { return buttonsNow.Contains(buttonName); }
        /// <summary>
        /// An axis name that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up. The stored value is also returned as
        /// is, with none of the smoothing Unity applies to keyboard axes.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        /// <summary>
        /// The result is the same as GetAxis in this stub, unlike Unity, where the raw value skips
        /// the smoothing that GetAxis applies.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
    }
}
