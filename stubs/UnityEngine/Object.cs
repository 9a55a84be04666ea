// Stand-in for the Unity engine: UnityEngine.Object (fake null, Instantiate with reference remapping, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050 // the Serializable / NonSerialized flags are what Unity serialization reads

namespace UnityEngine {
    public class Object {
        static int s_nextId;
        internal bool destroyed;
        readonly int _id = ++s_nextId;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => _id;

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) {
            if (obj == null) return;
            if (obj is GameObject || obj is Component) EngineHost.QueueDestroy(obj, Time.time + t);
            else obj.destroyed = true;
        }
        public static void DestroyImmediate(Object obj) {
            if (obj is GameObject g) g.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else if (obj != null) obj.destroyed = true;
        }
        /// <summary>
        /// A child object here carries its whole root into the DontDestroyOnLoad scene, and an
        /// object that is neither a GameObject nor a component is ignored; Unity only warns for an
        /// object that is not at the root, and keeps nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g == null) return;
            g = g.transform.root.gameObject;
            g.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
            g.RefreshActive();
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type).ToArray();
        static IEnumerable<Object> FindAll(Type type) {
            foreach (var g in GameObject.Live.ToList()) {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToList()) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, position, rotation);

        static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // The shallow copy keeps the original's id, and so its hash code, and shares its lists
            // and other reference fields; Unity gives a clone a new instance ID and copies its
            // serialized fields.
            if (src == null) { var copy = (Object)original.MemberwiseClone(); copy.name = original.name + "(Clone)"; return copy; }
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component oc && !(oc is Transform)) CopyFields(oc, (Component)pair.Value, map);
            if (parent != null) root.transform.SetParent(parent, false, false);
            if (pos.HasValue) { root.transform.position = pos.Value; root.transform.rotation = rot.Value; }
            root.sceneHandle = parent == null ? SceneManagement.SceneManager.ActiveHandle : 0;
            root.RefreshActive();
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
            var g = new GameObject(src.name, true) { activeSelf = src.activeSelf, layer = src.layer, tag = src.tag };
            map[src] = g;
            Transform st = src.transform, t = g.transform;
            map[st] = t;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st is RectTransform sr && t is RectTransform tr) sr.CopyRectTo(tr);
            foreach (var c in src.components) {
                if (c is Transform || c.destroyed) continue;
                var n = g.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
                map[c] = n;
            }
            foreach (var child in st.children) CloneTree(child.gameObject, map).transform.SetParent(t, false, false);
            return g;
        }

        static readonly object Skip = new object();
        static readonly Assembly StandIns = typeof(Object).Assembly;

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0) {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
                bool all = t.Assembly == StandIns;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!all && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object v = CopyValue(f.GetValue(from), map, depth);
                    if (v != Skip) f.SetValue(to, v);
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            // Each UnityEvent becomes a fresh, empty instance, so inspector-assigned (persistent)
            // listeners are dropped too, unlike Unity, which keeps persistent listeners on a
            // clone.
            if (IsUnityEvent(t)) return Activator.CreateInstance(t);
            if (depth > 10) return Skip;
            if (v is Array a) {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), map, depth + 1); na.SetValue(e == Skip ? a.GetValue(i) : e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var ne = CopyValue(e, map, depth + 1); nl.Add(ne == Skip ? e : ne); }
                return nl;
            }
            if ((t.Attributes & TypeAttributes.Serializable) != 0 && !(t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t)) {
                object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return Skip;
        }

        static bool IsUnityEvent(Type t) {
            for (; t != null; t = t.BaseType) if (t.FullName == "UnityEngine.Events.UnityEventBase") return true;
            return false;
        }
    }
}
