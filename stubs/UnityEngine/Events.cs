// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent listener lists (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Common base: the engine's Instantiate gives clones a fresh (empty) event of the field's type.</summary>
    public abstract class UnityEventBase
    {
        readonly List<Delegate> _calls = new List<Delegate>();

        protected void AddCall(Delegate d) { if (d != null) _calls.Add(d); }
        // Delegates compare by target and method, so a new method-group delegate removes the one added before.
        protected void RemoveCall(Delegate d) { _calls.RemoveAll(c => c.Equals(d)); }
        // Invoke walks a copy, so listeners may add or remove listeners while it runs.
        protected Delegate[] Calls() { return _calls.ToArray(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (UnityAction c in Calls()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
    }
}
