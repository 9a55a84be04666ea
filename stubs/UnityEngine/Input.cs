// Stand-in for the Unity engine: Input (keys pressed by the host, no touches), Touch and KeyCode.
using System.Collections.Generic;

namespace UnityEngine {
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input {
        static readonly HashSet<KeyCode> s_queued = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static readonly Touch[] s_noTouches = new Touch[0];

        // Host hook: during the next Step the key is down (GetKeyDown and GetKey), in the Step after that it is released (GetKeyUp).
        public static void PressKey(KeyCode key) => s_queued.Add(key);
        internal static void BeginFrame() {
            s_up.Clear();
            s_up.UnionWith(s_down);
            s_down.Clear();
            s_down.UnionWith(s_queued);
            s_queued.Clear();
        }
        internal static void ResetAll() { s_queued.Clear(); s_down.Clear(); s_up.Clear(); }

        public static bool GetKey(KeyCode key) => s_down.Contains(key);
        /// <summary>
        /// GetKey and GetKeyDown read the same set, so a key counts as held only in the one Step it
        /// went down. In Unity, GetKey stays true for every frame the key is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static int touchCount => 0;
        public static Touch[] touches => s_noTouches;
    }

    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3,
    }
}
