// Stand-in for the Unity engine: GameObject (components, activation with Awake/OnEnable/OnDisable, Find, destruction).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;     // roots only: 0 = in no scene (prefab template or being built)
        internal bool activeState;    // last activeInHierarchy sent to the components
        bool _activeSelf = true, _destroying;

        /// <summary>
        /// Any int is kept here, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted here, while Unity's tag setter throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { sceneHandle = SceneManager.ActiveHandle; RefreshActive(); }
        internal GameObject(string name, bool detached) {
            this.name = name;
            Live.Add(this);
            // Every object gets a RectTransform in this stub, whereas Unity gives a GameObject
            // made by its constructor a plain Transform.
            transform = (Transform)CreateComponent(typeof(RectTransform));
        }

        public GameObject gameObject => this;
        public bool activeSelf { get => _activeSelf; internal set => _activeSelf = value; }
        public bool activeInHierarchy => _activeSelf && !_destroying && !destroyed &&
            (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : SceneManager.IsLive(sceneHandle));

        public void SetActive(bool value) {
            if (_activeSelf == value) return;
            _activeSelf = value;
            RefreshActive();
        }

        // Sends Awake/OnEnable or OnDisable where activeInHierarchy changed, then descends.
        internal void RefreshActive() {
            bool now = activeInHierarchy;
            if (now == activeState) return;
            activeState = now;
            foreach (var c in components.ToList()) {
                if (c.destroyed || activeState != now) continue;
                if (now) c.Activate(); else c.Deactivate();
            }
            foreach (var child in transform.children.ToList()) child.gameObject.RefreshActive();
        }

        // ---- components ----
        [ThreadStatic] internal static GameObject Constructing;
        internal Component CreateComponent(Type t) {
            var prev = Constructing;
            Constructing = this;
            try {
                var c = (Component)Activator.CreateInstance(t, true);
                c.gameObject = this;
                components.Add(c);
                return c;
            } finally { Constructing = prev; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t) {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = CreateComponent(t);
            if (activeState) c.Activate();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => components.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public Component[] GetComponents(Type t) => components.Where(c => !c.destroyed && t.IsInstanceOfType(c)).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.GetComponents(t)).ToArray();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
        IEnumerable<GameObject> Tree(bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in transform.children.ToList()) foreach (var g in c.gameObject.Tree(includeInactive)) yield return g;
        }

        // ---- find ----
        // Active objects only, as Unity. "A/B/C": A is a root (or, failing that, any object named A), then a relative path.
        public static GameObject Find(string path) {
            if (string.IsNullOrEmpty(path)) return null;
            // The leading slash is stripped, so "/A" can still fall back to a non-root object
            // named A. In Unity a leading slash limits the first name to root objects.
            path = path.TrimStart('/');
            int i = path.IndexOf('/');
            string head = i < 0 ? path : path.Substring(0, i);
            var starts = Live.Where(g => g.name == head && g.activeInHierarchy).OrderBy(g => g.transform.parent == null ? 0 : 1).ToList();
            foreach (var s in starts) {
                var t = i < 0 ? s.transform : s.transform.Find(path.Substring(i + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        // ---- destruction ----
        internal void DestroyNow() {
            if (destroyed || _destroying) return;
            _destroying = true;
            RefreshActive();
            DestroyTree();
            transform.parent?.children.Remove(transform);
        }
        void DestroyTree() {
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (var c in components.ToList()) c.DestroyNow(true);
            destroyed = true;
            Live.Remove(this);
        }
    }

    public class Component : Object {
        internal bool awoken, enabledState, started;
        public GameObject gameObject { get; internal set; }
        protected Component() { gameObject = GameObject.Constructing; }

        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        /// <summary>
        /// This is a plain string compare, so an undefined tag just gives false here, unlike Unity,
        /// which also logs an error.
        /// </summary>
        public bool CompareTag(string t) => gameObject.tag == t;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

        internal virtual bool IsEnabled => true;
        internal void Activate() {
            if (!awoken) { awoken = true; Message("Awake"); }
            if (IsEnabled && !enabledState && gameObject.activeState && !destroyed) { enabledState = true; Message("OnEnable"); }
        }
        // Coroutines stop when the object goes inactive, not when only the behaviour is disabled.
        internal void Deactivate(bool objectInactive = true) {
            if (objectInactive) (this as MonoBehaviour)?.StopAllCoroutines();
            if (enabledState) { enabledState = false; Message("OnDisable"); }
        }
        internal void Message(string m) => (this as MonoBehaviour)?.Send(m, null);

        internal void DestroyNow(bool withObject = false) {
            if (destroyed) return;
            if (this is Transform && !withObject) { Debug.LogError("Can't destroy Transform component of '" + name + "'."); return; }
            Deactivate();
            if (awoken) Message("OnDestroy");
            (this as MonoBehaviour)?.StopAllCoroutines();
            destroyed = true;
            if (!withObject) gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component {
        internal bool enabledFlag = true;
        public bool enabled {
            get => enabledFlag;
            set {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (destroyed || !gameObject.activeState) return;
                if (value) Activate(); else Deactivate(false);
            }
        }
        internal override bool IsEnabled => enabledFlag;
        public bool isActiveAndEnabled => enabledFlag && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static MethodInfo FindMessage(Type type, string name, int argc) {
            var key = (type, name, argc);
            if (s_methods.TryGetValue(key, out var mi)) return mi;
            for (Type t = type; mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsAbstract && m.GetParameters().Length == argc);
            return s_methods[key] = mi;
        }

        // Calls a Unity message by name; exceptions are logged and counted, never thrown to the caller.
        internal void Send(string name, object[] args) {
            var mi = FindMessage(GetType(), name, args?.Length ?? 0);
            if (mi == null) return;
            object r = EngineHost.Guard(() => mi.Invoke(this, args));
            if (r is System.Collections.IEnumerator e && !destroyed) StartCoroutine(e);
        }

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return null; }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            EngineHost.Coroutines.Add(co);
            co.Tick();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToList()) c.Stop(); }
    }
}
