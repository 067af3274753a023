// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners
// (added, removed by delegate equality, invoked in order) and persistent calls, the inspector's joins (added by
// UnityEditor.Events.UnityEventTools.AddPersistentListener as the editor does, invoked before the runtime
// listeners, not removed by RemoveAllListeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
        [NonSerialized] internal List<Delegate> persistent = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        protected void Remove(Delegate d) => listeners.RemoveAll(x => x.Equals(d));
        protected Delegate[] Snapshot() { var all = new List<Delegate>(persistent); all.AddRange(listeners); return all.ToArray(); }
        public void RemoveAllListeners() => listeners.Clear();
        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1); }
    }
}

namespace UnityEditor.Events
{
    /// <summary>The editor's calls that join an event to a method as the inspector does (a persistent call).</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) => unityEvent.persistent.Add(call);
    }
}
