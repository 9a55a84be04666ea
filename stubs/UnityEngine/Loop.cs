// Stand-in for the Unity engine: the player loop (EngineHost, host-side hooks), Time and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    // Host-side hooks: the start program and the tests drive the engine through this class.
    public static class EngineHost {
        public static float FrameTime = 0.05f;
        public static int ExceptionCount;
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<(Object, float)> s_destroyQueue = new List<(Object, float)>();

        internal static object Guard(Func<object> call) {
            try { return call(); }
            catch (Exception e) {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                ExceptionCount++;
                Debug.LogException(e);
                return null;
            }
        }
        internal static void QueueDestroy(Object o, float at) => s_destroyQueue.Add((o, at));

        static IEnumerable<MonoBehaviour> Running() =>
            GameObject.Live.Where(g => g.activeState).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

        // Runs one frame of the player loop.
        public static void Step() {
            Time.Advance(FrameTime);
            Input.BeginFrame();
            SceneManager.ProcessPending();
            foreach (var b in Running()) if (b.enabledState && !b.started && !b.destroyed) { b.started = true; b.Send("Start", null); }
            Each("Update");
            // FixedUpdate runs exactly once per Step, after Update. Unity runs it on its own fixed
            // timestep, zero or more times a frame and before Update.
            Each("FixedUpdate");
            foreach (var c in Coroutines.ToList()) if (!c.done && c.lastFrame != Time.frameCount) c.Tick();
            Each("LateUpdate");
            foreach (var d in s_destroyQueue.Where(d => d.Item2 <= Time.time).ToList()) {
                s_destroyQueue.Remove(d);
                Object.DestroyImmediate(d.Item1);
            }
        }
        static void Each(string message) {
            foreach (var b in Running()) if (b.enabledState && b.started && !b.destroyed) b.Send(message, null);
        }

        // Steps frames until `seconds` of game time have passed.
        public static void Run(float seconds) {
            float end = Time.unscaledTime + seconds - FrameTime * 0.001f;
            do Step(); while (Time.unscaledTime < end);
        }

        public static void SendApplicationPause(bool paused) => Broadcast("OnApplicationPause", paused);
        public static void Quit() => Broadcast("OnApplicationQuit");
        public static void Broadcast(string message, params object[] args) {
            foreach (var b in Running()) if (!b.destroyed) b.Send(message, args.Length == 0 ? null : args);
        }

        // Destroys every object and clears scenes, prefabs, PlayerPrefs cache, coroutines, time and input.
        public static void Reset() {
            for (int pass = 0; pass < 5 && GameObject.Live.Count > 0; pass++)   // OnDestroy may create objects: those go too
                foreach (var g in GameObject.Live.Where(g => g.transform.parent == null).ToList()) g.DestroyNow();
            GameObject.Live.Clear();
            Coroutines.Clear(); s_destroyQueue.Clear();
            SceneManager.ResetAll();
            Resources.ResetAll();
            PlayerPrefs.Reload();
            Time.ResetAll();
            Input.ResetAll();
            Analytics.Analytics.Events.Clear();
            Social.ResetAll();
            PlayFab.PlayFabClientAPI.ResetStandIn(); Facebook.Unity.FB.ResetStandIn();   // the service sessions of the old process
            ExceptionCount = 0;
        }
    }

    public static class Time {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        static float s_levelLoadAt;
        /// <summary>
        /// dt is the fixed EngineHost.FrameTime passed in by Step, where Unity measures real frame
        /// time, so time and frameCount here depend only on the number of Steps and on timeScale.
        /// </summary>
        internal static void Advance(float dt) {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
            timeSinceLevelLoad = time - s_levelLoadAt;
        }
        internal static void LevelLoaded() { s_levelLoadAt = time; timeSinceLevelLoad = 0; }
        internal static void ResetAll() { time = deltaTime = unscaledTime = unscaledDeltaTime = timeSinceLevelLoad = s_levelLoadAt = 0; frameCount = 0; timeScale = 1; }
    }

    public class YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // A running coroutine: a stack of nested enumerators and what the top one waits for.
    public sealed class Coroutine : YieldInstruction {
        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool done;
        internal int lastFrame = -1;
        Coroutine _parent;   // resumes in the frame this one ends
        Func<bool> _wait;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _stack.Push(routine); }

        internal void Tick() {
            if (done) return;
            lastFrame = Time.frameCount;
            if (_wait != null && _wait()) return;
            _wait = null;
            while (!done && _wait == null) {
                if (_owner == null) { Stop(); return; }
                var top = _stack.Peek();
                bool more = false, ok = false;
                EngineHost.Guard(() => { more = top.MoveNext(); ok = true; return null; });
                if (!ok) { Stop(); return; }
                if (!more) {
                    _stack.Pop();
                    if (_stack.Count == 0) Stop();
                    continue;
                }
                object y = top.Current;
                switch (y) {
                    case WaitForSeconds w: float until = Time.time + w.seconds; _wait = () => Time.time < until - 1e-5f; break;
                    case Coroutine c: _wait = () => !c.done; c._parent = this; break;
                    case AsyncOperation op: _wait = () => !op.isDone; break;
                    case CustomYieldInstruction cy: _wait = () => cy.keepWaiting; break;
                    case IEnumerator e: _stack.Push(e); break;
                    default: _wait = () => false; break;   // null and anything else: next frame
                }
            }
        }
        internal void Stop() {
            done = true;
            _owner?.coroutines.Remove(this);
            EngineHost.Coroutines.Remove(this);
            if (_parent != null && !_parent.done && _parent.lastFrame == Time.frameCount) { var p = _parent; _parent = null; p.Tick(); }
        }
    }
}
