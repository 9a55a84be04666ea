// Stand-in for the Unity engine: Resources (registered prefabs, text files under Resources.Root, blank art) and asset types, WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
    public static class Resources {
        // Host hooks: the folder text assets are read from, and prefabs registered by path.
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        static readonly string[] s_textExt = { ".txt", ".csv", ".json", ".bytes", ".xml" };

        // Keeps `prefab` as a template outside every scene: no messages, no Update; Load/Instantiate use it.
        public static void RegisterPrefab(string path, GameObject prefab) {
            if (s_prefabs.TryGetValue(path, out var old) && old != prefab && old != null) old.DestroyNow();
            prefab.transform.SetParent(null, false, false);
            prefab.sceneHandle = 0;
            prefab.RefreshActive();
            s_prefabs[path] = prefab;
        }
        internal static void ResetAll() { s_prefabs.Clear(); s_cache.Clear(); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type) {
            if (s_prefabs.TryGetValue(path, out var go) && go != null) {
                if (type.IsInstanceOfType(go)) return go;
                if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            }
            if (s_cache.TryGetValue((path, type), out var hit) && hit != null) return hit;
            Object asset = null;
            if (type == typeof(Object) || type == typeof(TextAsset)) {
                string file = s_textExt.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
                if (file != null) asset = new TextAsset(File.ReadAllBytes(file));
            }
            if (asset == null) {
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(TextAsset)) {
                    // A miss here logs a warning before giving null, while Unity's Resources.Load
                    // returns null without logging.
                    Debug.LogWarning("Resources.Load: nothing at '" + path + "' (" + type.Name + ")");
                    return null;
                }
                // Missing art: a blank placeholder of the asked type (a texture when untyped).
                Type t = type == typeof(Object) || type == typeof(Texture) ? typeof(Texture2D) : type;
                // Unity gives null for any missing path, but this stub gives null only when the
                // asked type is abstract.
                if (t.IsAbstract) return null;
                asset = (Object)Activator.CreateInstance(t, true);
            }
            asset.name = Path.GetFileName(path);
            return s_cache[(path, type)] = asset;
        }
        /// <summary>
        /// Completes at once and unloads nothing, while Unity's call frees unreferenced assets
        /// asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }

    public class TextAsset : Object {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => Encoding.UTF8.GetString(_bytes);
        public override string ToString() => text;
    }

    public class Texture : Object {
        public virtual int width { get; set; } = 8;
        public virtual int height { get; set; } = 8;
    }
    public class Texture2D : Texture {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class Cubemap : Texture { }

    public class Sprite : Object {
        /// <summary>
        /// Rect, pivot and pixelsPerUnit are ignored and the texture is not kept, unlike Unity's
        /// Sprite, which stores them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite { name = texture?.name ?? "" };
    }

    public class Shader : Object {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name yields a shader, created and cached on first request, while Unity's Shader.Find
        /// returns null for a shader it does not have.
        /// </summary>
        public static Shader Find(string name) => s_shaders.TryGetValue(name, out var s) ? s : s_shaders[name] = new Shader { name = name };
    }

    public class Material : Object {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader;
        public Material() { }
        public Material(Material source) {
            shader = source.shader; name = source.name;
            foreach (var p in source._props) _props[p.Key] = p.Value;
        }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetFloat(string n, float v) => _props[n] = v;
        public float GetFloat(string n) => _props.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public void SetTexture(string n, Texture v) => _props[n] = v;
        public Texture GetTexture(string n) => _props.TryGetValue(n, out var v) ? v as Texture : null;
    }

    // Web request: hands on to HttpClient; file:// URLs read the local file. The texture of any answer is a blank Texture2D.
    public class WWW : CustomYieldInstruction, IDisposable {
        static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        readonly Task _task;
        byte[] _bytes = new byte[0];
        public string url { get; }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        /// <summary>Host setting: no outside network; other than file:// URLs, requests fail at once.</summary>
        public static bool Offline;

        readonly int _frame = Time.frameCount;   // like Unity's, a request is never done in the frame that made it

        public WWW(string url) {
            this.url = url;
            _task = Task.CompletedTask;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
                try { _bytes = File.ReadAllBytes(new Uri(url).LocalPath); } catch (Exception e) { error = e.Message; }
            } else if (Offline) error = "Cannot resolve destination host";
            else _task = Fetch();
        }
        async Task Fetch() {
            try {
                using var resp = await s_http.GetAsync(url).ConfigureAwait(false);
                foreach (var h in resp.Headers.Concat(resp.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                responseHeaders["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                _bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            } catch (Exception e) { error = e.Message; }
        }
        public bool isDone => _task.IsCompleted && Time.frameCount > _frame;
        public override bool keepWaiting => !isDone;
        public byte[] bytes { get { _task.Wait(); return _bytes; } }
        public Texture2D texture => new Texture2D(8, 8) { name = Path.GetFileName(url) };
        public void Dispose() { }
    }
}
