// Stand-in for the Unity engine: SceneManager, Scene and AsyncOperation; scene content comes from builders the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine {
    public class AsyncOperation : YieldInstruction {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Finish() { progress = 1f; isDone = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        SceneManager.Data D => SceneManager.Get(handle);
        public string name => D?.name ?? "";
    }

    public static class SceneManager {
        internal class Data { public int handle; public string name; public bool live; }
        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<int, Data> s_scenes = new Dictionary<int, Data>();
        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        static readonly List<(AsyncOperation op, string name, LoadSceneMode mode)> s_pending = new List<(AsyncOperation, string, LoadSceneMode)>();
        static int s_active, s_nextHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // Host hook: `build` creates the scene's objects (new GameObject / AddComponent / Instantiate); they land in that scene,
        // and get Awake/OnEnable only after the whole build returned, as Unity wakes a loaded scene.
        public static void RegisterScene(string name, Action build) {
            s_builders[name] = build;
        }

        internal static Data Get(int handle) {
            if (handle == DontDestroyHandle && !s_scenes.ContainsKey(handle))
                s_scenes[handle] = new Data { handle = handle, name = "DontDestroyOnLoad", live = true };
            return s_scenes.TryGetValue(handle, out var d) ? d : null;
        }
        internal static bool IsLive(int handle) => handle != 0 && (Get(handle)?.live ?? false);
        internal static int ActiveHandle {
            get {
                if (!s_scenes.ContainsKey(s_active)) s_active = NewScene("").handle;
                return s_active;
            }
        }
        static Data NewScene(string name) {
            var d = new Data { handle = s_nextHandle++, name = name, live = true };
            s_scenes[d.handle] = d;
            return d;
        }
        public static Scene GetActiveScene() => new Scene(ActiveHandle);
        public static void MoveGameObjectToScene(GameObject go, Scene scene) {
            // Any child object takes its whole root along; Unity moves only root GameObjects and
            // reports an error for a child.
            go = go.transform.root.gameObject;
            go.sceneHandle = scene.handle;
            go.RefreshActive();
        }

        // As in Unity, the load happens at the start of the next frame (EngineHost.Step).
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
            if (!s_builders.ContainsKey(sceneName)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered (SceneManager.RegisterScene).");
                return null;
            }
            var op = new AsyncOperation();
            s_pending.Add((op, sceneName, mode));
            return op;
        }

        internal static void ProcessPending() {
            while (s_pending.Count > 0) {
                var p = s_pending[0];
                p.op.progress = 0.9f;
                if (!p.op.allowSceneActivation) return;
                s_pending.RemoveAt(0);
                Activate(p.name, p.mode);
                p.op.Finish();
            }
        }

        static void Unload(int handle) {
            foreach (var g in GameObject.Live.Where(g => g.transform.parent == null && g.sceneHandle == handle).ToList()) g.DestroyNow();
            sceneUnloaded?.Invoke(new Scene(handle));
            s_scenes.Remove(handle);
        }

        static void Activate(string name, LoadSceneMode mode) {
            Scene old = GetActiveScene();
            if (mode == LoadSceneMode.Single) foreach (var h in s_scenes.Keys.Where(h => h > 0).ToList()) Unload(h);
            var d = NewScene(name);
            d.live = false;
            if (mode == LoadSceneMode.Single) { s_active = d.handle; Time.LevelLoaded(); }
            int prevActive = s_active;
            s_active = d.handle;
            EngineHost.Guard(() => { s_builders[name](); return null; });
            s_active = mode == LoadSceneMode.Single ? d.handle : prevActive;
            d.live = true;
            foreach (var g in GameObject.Live.Where(g => g.transform.parent == null && g.sceneHandle == d.handle).ToList()) g.RefreshActive();
            var scene = new Scene(d.handle);
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
        }

        internal static void ResetAll() {
            s_scenes.Clear(); s_builders.Clear(); s_pending.Clear();
            s_active = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
