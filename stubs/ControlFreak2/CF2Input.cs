// Stand-in for Control Freak 2's input (ControlFreak2.CF2Input): keys and touches hand on to UnityEngine.Input.
using UnityEngine;

namespace ControlFreak2 {
    public static class CF2Input {
        public static bool GetKey(KeyCode key) { return Input.GetKey(key); }
        public static bool GetKeyDown(KeyCode key) { return Input.GetKeyDown(key); }
        public static bool GetKeyUp(KeyCode key) { return Input.GetKeyUp(key); }
        public static int touchCount { get { return Input.touchCount; } }
        public static Touch[] touches { get { return Input.touches; } }
    }
}
