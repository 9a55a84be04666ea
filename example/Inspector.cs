using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does what the Unity Inspector does for the scenes: fills the serialized references of the game's
/// components before they wake. A missing UI element becomes a child object named after the field,
/// a reference to another game component points at the one in the scene, art is a blank placeholder.
/// </summary>
public static class Inspector
{
    /// <summary>Array lengths the code indexes, by "Class.Field"; other arrays of parts are empty.</summary>
    public static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int>();

    /// <summary>Per-type set-up that runs after the fill (data the Inspector held).</summary>
    public static readonly Dictionary<Type, Action<Component>> Setups = new Dictionary<Type, Action<Component>>();

    /// <summary>Adds a set-up for T after any other set-up the scenes hold for it.</summary>
    public static void Add<T>(Action<T> setup) where T : Component
    {
        Action<Component> action = c => setup((T)c);
        Setups[typeof(T)] = Setups.TryGetValue(typeof(T), out var other) ? other + action : action;
    }

    /// <summary>Puts the toggle in the group, switched on or off.</summary>
    public static GameObject Grouped(GameObject toggle, ToggleGroup group, bool on = false)
    {
        toggle.GetComponent<Toggle>().group = group;
        toggle.GetComponent<Toggle>().isOn = on;
        return toggle;
    }

    /// <summary>Screens whose panel (MainBackgroundButton) is shown from the start; the others wait for Show(true).</summary>
    public static readonly HashSet<Type> ShownAtStart = new HashSet<Type>();

    /// <summary>Components the code expects beside another on the same object (the prefab held them).</summary>
    public static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>();

    static readonly Assembly GameAssembly = typeof(UIManager).Assembly;

    static readonly List<GameObject> Pending = new List<GameObject>();

    /// <summary>Creates an object with the components, inactive until ActivateAll when it is a root.</summary>
    public static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent == null) { go.SetActive(false); Pending.Add(go); }
        else go.transform.SetParent(parent);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>Fills every component of the roots made since the last call, then activates them (Awake, OnEnable); a
    /// screen a set-up left showing keeps its panel on until the game first hides it.</summary>
    public static void ActivateAll()
    {
        var roots = FillAll();
        foreach (var screen in roots.SelectMany(r => r.GetComponentsInChildren<UIScreen>(true)))
            if (!ShownAtStart.Contains(screen.GetType()) && !screen.IsShowing) screen.MainBackgroundButton.gameObject.SetActive(false);
        foreach (var root in roots) root.SetActive(true);
    }

    /// <summary>Fills every component of the roots made since the last call and leaves them inactive (prefab templates).</summary>
    public static GameObject[] FillAll()
    {
        var roots = Pending.ToArray();
        Pending.Clear();
        var done = new HashSet<Component>();
        bool more = true;
        while (more)
        {
            more = false;
            foreach (var component in roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToArray())
            {
                if (!done.Add(component)) continue;
                more = true;
                FillComponent(component, roots);
            }
        }
        return roots;
    }

    static bool IsSerialized(FieldInfo field)
    {
        if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute))) return false;
        return field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
    }

    static void FillComponent(Component component, GameObject[] roots)
    {
        for (var type = component.GetType(); type != null && type.Assembly != typeof(MonoBehaviour).Assembly; type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!IsSerialized(field) || !IsNull(field.GetValue(component))) continue;
                object value = Make(field.FieldType, field.Name, component, roots, type.Name + "." + field.Name);
                if (value != null) field.SetValue(component, value);
            }
        }
        if (Setups.TryGetValue(component.GetType(), out var setup)) setup(component);
    }

    static bool IsNull(object value)
    {
        if (value is UnityEngine.Object o) return o == null;
        return value == null;
    }

    static object Make(Type type, string name, Component owner, GameObject[] roots, string key, bool fresh = false)
    {
        if (type == typeof(string)) return "";
        if (type == typeof(AnimationCurve)) return AnimationCurve.Linear(0, 0, 1, 1);
        if (type == typeof(GameObject)) return Child(owner, name).gameObject;
        if (typeof(Component).IsAssignableFrom(type)) return MakeComponent(type, name, owner, fresh ? null : roots);
        if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return Resources.Load(name, type);
        if (type.IsArray)
        {
            var element = type.GetElementType();
            int length = ArrayLengths.TryGetValue(key, out var n) ? n : (typeof(UnityEngine.Object).IsAssignableFrom(element) && !typeof(Component).IsAssignableFrom(element) ? 4 : 0);
            var array = Array.CreateInstance(element, length);
            for (int i = 0; i < length; i++) array.SetValue(Make(element, name + i, owner, roots, key + "[]", true), i);
            return array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (type.IsClass && !type.IsAbstract && type.GetCustomAttribute<SerializableAttribute>() != null
            && !typeof(IDictionary).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            return Activator.CreateInstance(type);
        if (type.IsClass && type.Namespace == "UnityEngine.Events" && !type.IsAbstract) return Activator.CreateInstance(type);
        return null;
    }

    /// <summary>A hidden screen's parts sit on its panel, which Show toggles.</summary>
    static Transform Child(Component owner, string name)
    {
        var parent = owner.transform;
        if (owner is UIScreen screen && name != nameof(UIScreen.MainBackgroundButton) && !ShownAtStart.Contains(owner.GetType()))
        {
            if (screen.MainBackgroundButton == null) screen.MainBackgroundButton = (Button)MakeComponent(typeof(Button), nameof(UIScreen.MainBackgroundButton), owner, null);
            parent = screen.MainBackgroundButton.transform;
        }
        var child = parent.Find(name);
        return child != null ? child : new GameObject(name).transform.WithParent(parent);
    }

    static Transform WithParent(this Transform child, Transform parent)
    {
        child.SetParent(parent);
        return child;
    }

    static object MakeComponent(Type type, string name, Component owner, GameObject[] roots)
    {
        if (type.Assembly == GameAssembly && roots != null)
        {
            // Another of the game's parts: the Inspector points at the one in the scene (or a kept manager).
            var existing = roots.SelectMany(r => r.GetComponentsInChildren(type, true)).FirstOrDefault()
                ?? UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault() as Component;
            if (existing != null) return existing;
            if (IsSingleton(type)) return null;
            name = type.Name;
        }
        if (type.IsAbstract || type.IsInterface) return null;
        var child = Child(owner, name);
        var component = child.GetComponent(type) ?? child.gameObject.AddComponent(type);
        if (typeof(Selectable).IsAssignableFrom(type) && child.GetComponent<Image>() == null) child.gameObject.AddComponent<Image>();
        if (Companions.TryGetValue(type, out var companions))
            foreach (var companion in companions) if (child.GetComponent(companion) == null) child.gameObject.AddComponent(companion);
        return component;
    }

    static bool IsSingleton(Type type)
    {
        for (var t = type; t != null; t = t.BaseType)
            if (t.IsGenericType && t.Name.Contains("Singleton")) return true;
        return type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static) != null;
    }
}
