// Stand-in for Unity's coroutine machinery: Coroutine, YieldInstruction, WaitForSeconds(Realtime), WaitForEndOfFrame,
// WaitForFixedUpdate, WaitUntil/WaitWhile, CustomYieldInstruction, AsyncOperation; plus the scheduler that the frame
// loop in Engine.cs drives, and MonoBehaviour.Invoke/InvokeRepeating timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int waitFrame, waitStamp;
        internal double resumeTime;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeField + waitTime;
                bool wait = Time.realtimeField < until;
                if (!wait) until = -1;
                return wait;
            }
        }
        public override void Reset() => until = -1;
    }
    /// <summary>
    /// Unity's WaitUntil takes its predicate in a public constructor, but this stub declares none,
    /// so predicate is never assigned here.
    /// </summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public override bool keepWaiting => !predicate();
    }
    /// <summary>
    /// Like WaitUntil here, this has no constructor that takes the predicate, unlike Unity's
    /// WaitWhile(Func&lt;bool&gt;).
    /// </summary>
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public override bool keepWaiting => predicate();
    }

    /// <summary>
    /// Unity's AsyncOperation has a public completed event, but this stub exposes none, so no
    /// outside code can fill completedField for Complete to raise.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool doneField;
        Action<AsyncOperation> completedField;
        public virtual bool isDone => doneField;
        public virtual float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>Marks the operation done and raises completed (stand-in side: the code that runs the operation calls this).</summary>
        internal protected void Complete()
        {
            if (doneField) return;
            doneField = true; progress = 1f;
            var c = completedField; completedField = null;
            if (c != null) Engine.Safe(() => c(this));
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static int stamp;
        class InvokeEntry { public MonoBehaviour owner; public string method; public double time; public float rate; }
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        internal static void Clear() { foreach (var c in running) c.done = true; running.Clear(); invokes.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!Object.Alive(owner) || owner.go == null) return null;
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.go.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved; object cur = null;
                try { moved = top.MoveNext(); if (moved) cur = top.Current; }
                catch (Exception e) { Engine.LogException(e); Finish(co, true); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co, true); return; }
                    continue;
                }
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = cur; co.waitFrame = Time.frameCount; co.waitStamp = stamp;
                if (cur is WaitForSeconds ws) co.resumeTime = Time.timeField + ws.seconds;
                return;
            }
        }

        static void Finish(Coroutine co, bool completed)
        {
            co.done = true;
            running.Remove(co);
            if (!completed) return;
            foreach (var w in running.Where(r => ReferenceEquals(r.wait, co)).ToArray())
                if (!w.done && Alive(w)) { w.wait = null; Advance(w); }
        }

        static bool Alive(Coroutine co) => Object.Alive(co.owner) && co.owner.go != null && co.owner.go.activeInHierarchy;

        static void RunPhase(Func<Coroutine, bool> ready)
        {
            stamp++;
            foreach (var co in running.ToArray())
            {
                if (co.done || co.waitStamp >= stamp) continue;
                if (!Alive(co)) { Finish(co, false); continue; }
                if (ready(co)) Advance(co);
            }
        }
        /// <summary>
        /// Here fixed-step waits resume at most once per frame, in a frame after the yield, whereas
        /// Unity resumes them after each physics step, which may run several times or not at all in
        /// a frame.
        /// </summary>
        internal static void RunFixed() => RunPhase(co => co.wait is WaitForFixedUpdate && co.waitFrame < Time.frameCount);
        internal static void RunEndOfFrame() => RunPhase(co => co.wait is WaitForEndOfFrame);
        internal static void RunFrame() => RunPhase(co =>
        {
            if (co.waitFrame >= Time.frameCount) return false;
            switch (co.wait)
            {
                case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
                case WaitForSeconds _: return Time.timeField >= co.resumeTime;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        });

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in running.Where(c => c.owner == owner && ReferenceEquals(c.root, routine)).ToArray()) Finish(co, false);
        }
        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.owner == owner && !routine.done) Finish(routine, false);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) Finish(co, false);
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        internal static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => i.time <= Time.timeField).OrderBy(i => i.time).ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (!Object.Alive(i.owner)) { invokes.Remove(i); continue; }
                if (i.rate > 0) i.time += i.rate; else invokes.Remove(i);
                var m = Engine.FindMethod(i.owner.GetType(), i.method, 0);
                if (m != null) Engine.Call(i.owner, m, null);
            }
        }
    }
}
