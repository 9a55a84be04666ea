// Stand-in for More Effective Coroutines (MovementEffects.Timing): IEnumerator<float> coroutines run in the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects {
    /// <summary>Names a running coroutine. A class, so callers may keep null or a blank one.</summary>
    public class CoroutineHandle { internal bool Killed; }

    /// <summary>
    /// Runs each coroutine's first step at once, then from a hidden runner's Update. A yielded value is the
    /// Time.time to resume at; a value already past (0, or a small raw float) resumes on the next frame.
    /// </summary>
    public class Timing : MonoBehaviour {
        class Entry { public IEnumerator<float> Routine; public CoroutineHandle Handle; public float At; public int SteppedFrame; }

        static Timing _runner;
        readonly List<Entry> _running = new List<Entry>();

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine) {
            var e = new Entry { Routine = coroutine, Handle = new CoroutineHandle() };
            if (Step(e)) Runner._running.Add(e);
            return e.Handle;
        }

        public static void KillCoroutines(CoroutineHandle handle) { if (handle != null) handle.Killed = true; }

        public static float WaitForSeconds(float seconds) { return Time.time + seconds; }

        /// <summary>Runs an action on the next frame (used by the other stand-ins for their callbacks).</summary>
        internal static void NextFrame(Action action) { RunCoroutine(Once(action)); }

        static IEnumerator<float> Once(Action action) { yield return 0f; action(); }

        static Timing Runner {
            get {
                if (_runner == null) {
                    var go = new GameObject("TimingRunner");
                    DontDestroyOnLoad(go);
                    _runner = go.AddComponent<Timing>();
                }
                return _runner;
            }
        }

        /// <summary>Resumes a coroutine once; false when it ended, threw or was killed.</summary>
        static bool Step(Entry e) {
            if (e.Handle.Killed) return false;
            try {
                if (!e.Routine.MoveNext()) return false;
            } catch (Exception ex) {
                Debug.LogException(ex);
                return false;
            }
            e.At = e.Routine.Current;
            e.SteppedFrame = Time.frameCount;
            return !e.Handle.Killed;
        }

        void Update() {
            float now = Time.time;
            foreach (var e in _running.ToArray())
                if (e.Handle.Killed || (Time.frameCount != e.SteppedFrame && now >= e.At && !Step(e))) _running.Remove(e);
        }
    }
}
