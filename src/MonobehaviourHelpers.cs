using System.Linq;
using FSG.Log;
using UnityEngine;

/// <summary>
/// The extension form this.CheckReferenceSet(x) for files that import no helper namespace
/// (CareerMapRaceElement, BottomBarUI, CarSelectionUI).
/// </summary>
public static class MonobehaviourHelperExtensions
{
    public static void CheckReferenceSet<T>(this MonoBehaviour owner, T reference) where T : class
    {
        FSG.Util.MonobehaviourHelpers.CheckReferenceSet<T>(owner, reference);
    }
}

namespace FSG.Util
{
    /// <summary>
    /// Checks for Inspector references and components. A missing one is logged as an error naming
    /// the owner; nothing throws.
    /// </summary>
    public static class MonobehaviourHelpers
    {
        /// <summary>
        /// T may be any reference type (Sprite, GameObject, arrays). When both arguments are
        /// MonoBehaviours, the reversed call reference.CheckReferenceSet(owner) binds here with the
        /// two swapped, so a null owner means the reference is the missing one.
        /// </summary>
        public static void CheckReferenceSet<T>(this MonoBehaviour owner, T reference) where T : class
        {
            if (IsNull(owner))
            {
                LogMissing(reference as MonoBehaviour, "a reference");
            }
            else if (IsNull(reference))
            {
                LogMissing(owner, "the " + typeof(T).Name + " reference");
            }
        }

        /// <summary>
        /// The reversed form; the receiver may be null.
        /// </summary>
        public static void CheckReferenceSet(this Object reference, MonoBehaviour owner)
        {
            if (IsNull(reference))
            {
                LogMissing(owner, "a reference");
            }
        }

        public static void CheckArrayReferenceSet<T>(this MonoBehaviour owner, T[] array) where T : class
        {
            if (array == null || array.Length == 0)
            {
                LogMissing(owner, "the " + typeof(T).Name + " array");
                return;
            }
            for (int i = 0; i < array.Length; i++)
            {
                if (IsNull(array[i]))
                {
                    LogMissing(owner, string.Format("{0} element {1}", typeof(T).Name, i));
                }
            }
        }

        /// <summary>
        /// A component already in the field is kept; otherwise it is fetched from the owner.
        /// </summary>
        public static void CheckComponentExists<T>(this MonoBehaviour owner, ref T component) where T : Component
        {
            if (component == null)
            {
                component = CheckComponentExists<T>(owner);
            }
        }

        public static T CheckComponentExists<T>(MonoBehaviour owner) where T : Component
        {
            T component = owner.GetComponent<T>();
            if (component == null)
            {
                LogMissing(owner, "the " + typeof(T).Name + " component");
            }
            return component;
        }

        /// <summary>
        /// Searches the children, inactive ones too since panels start hidden, but not the owner
        /// itself (UIManager's own Canvas is not the dirt canvas).
        /// </summary>
        public static T CheckChildComponentExists<T>(MonoBehaviour owner) where T : Component
        {
            T component = owner.GetComponentsInChildren<T>(true).FirstOrDefault(c => c.gameObject != owner.gameObject);
            if (component == null)
            {
                LogMissing(owner, "a child " + typeof(T).Name + " component");
            }
            return component;
        }

        public static void CheckChildComponentExists<T>(MonoBehaviour owner, out T component) where T : Component
        {
            component = CheckChildComponentExists<T>(owner);
        }

        public static T[] CheckChildComponentsExist<T>(MonoBehaviour owner) where T : Component
        {
            T[] components = owner.GetComponentsInChildren<T>(true);
            if (components.Length == 0)
            {
                LogMissing(owner, "child " + typeof(T).Name + " components");
            }
            return components;
        }

        static bool IsNull(object o)
        {
            if (o is Object)
            {
                return (Object)o == null;
            }
            return o == null;
        }

        static void LogMissing(MonoBehaviour owner, string what)
        {
            FSGDebug.LogErrorFormat("{0} ({1}): {2} is missing.", owner == null ? "?" : owner.name, owner == null ? "?" : owner.GetType().Name, what);
        }
    }

    /// <summary>
    /// The out form of CheckComponentExists; it cannot share a class with the ref form.
    /// </summary>
    public static class MonobehaviourOutHelpers
    {
        public static void CheckComponentExists<T>(this MonoBehaviour owner, out T component) where T : Component
        {
            component = MonobehaviourHelpers.CheckComponentExists<T>(owner);
        }
    }
}

namespace FSG
{
    /// <summary>
    /// Extension forms for files that import only FSG.
    /// </summary>
    public static class MonobehaviourExtensions
    {
        public static T CheckComponentExists<T>(this MonoBehaviour owner) where T : Component
        {
            return Util.MonobehaviourHelpers.CheckComponentExists<T>(owner);
        }

        public static T CheckChildComponentExists<T>(this MonoBehaviour owner) where T : Component
        {
            return Util.MonobehaviourHelpers.CheckChildComponentExists<T>(owner);
        }

        public static T[] CheckChildComponentsExist<T>(this MonoBehaviour owner) where T : Component
        {
            return Util.MonobehaviourHelpers.CheckChildComponentsExist<T>(owner);
        }
    }
}

namespace TORBENIA.Util
{
    /// <summary>
    /// The TORBENIA.Util name of FSG.Util.MonobehaviourHelpers: the same checks.
    /// </summary>
    public static class MonobehaviourHelpers
    {
        public static void CheckReferenceSet<T>(this MonoBehaviour owner, T reference) where T : class
        {
            FSG.Util.MonobehaviourHelpers.CheckReferenceSet<T>(owner, reference);
        }

        public static void CheckReferenceSet(this Object reference, MonoBehaviour owner)
        {
            FSG.Util.MonobehaviourHelpers.CheckReferenceSet(reference, owner);
        }

        public static void CheckArrayReferenceSet<T>(this MonoBehaviour owner, T[] array) where T : class
        {
            FSG.Util.MonobehaviourHelpers.CheckArrayReferenceSet<T>(owner, array);
        }
    }
}
