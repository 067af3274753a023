// Stand-in for Unity's ResourceManagement package (UnityEngine.ResourceManagement.AsyncOperations:
// AsyncOperationHandle, AsyncOperationHandle<T>, AsyncOperationStatus; UnityEngine.ResourceManagement.ResourceLocations:
// IResourceLocation; UnityEngine.ResourceManagement.ResourceManager). An operation completes on the frame loop's next
// tick (Engine.Ticking) after it is made, or at once when already known (Localization) or on WaitForCompletion.
// A handle can be yielded in a coroutine (it is an IEnumerator that runs until the operation is done), awaited
// through Task, or followed with Completed (called at once when subscribed after completion).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>The shared state behind handles (Unity keeps this in its internal operation classes).</summary>
    internal class Operation
    {
        public object Result;
        public AsyncOperationStatus Status;
        public Exception OperationException;
        public bool IsDone, Released;
        readonly Func<object> work;
        readonly Func<bool> ready;
        readonly TaskCompletionSource<object> task = new TaskCompletionSource<object>();
        readonly List<KeyValuePair<Delegate, Action>> callbacks = new List<KeyValuePair<Delegate, Action>>();

        /// <summary>work gives the result or throws to fail; it runs once ready (if given) answers true.</summary>
        public Operation(Func<object> work, Func<bool> ready = null) { this.work = work; this.ready = ready; }

        public static Operation Done(object result)
        {
            var op = new Operation(() => result);
            op.Finish();
            return op;
        }

        public static Operation Later(Func<object> work, Func<bool> ready = null)
        {
            var op = new Operation(work, ready);
            OperationQueue.Add(op);
            return op;
        }

        public bool Ready => ready == null || ready();
        public Task<object> Task => task.Task;

        public void Finish()
        {
            if (IsDone) return;
            try { Result = work(); Status = AsyncOperationStatus.Succeeded; }
            catch (Exception e)
            {
                Result = null; Status = AsyncOperationStatus.Failed; OperationException = e;
                Debug.LogError(e.Message);
            }
            IsDone = true;
            task.TrySetResult(Result);
            foreach (var c in callbacks.ToArray()) Engine.Safe(c.Value);
            callbacks.Clear();
        }

        public void AddCallback(Delegate key, Action run)
        {
            if (IsDone) run();
            else callbacks.Add(new KeyValuePair<Delegate, Action>(key, run));
        }

        public void RemoveCallback(Delegate key)
        {
            int i = callbacks.FindIndex(c => Equals(c.Key, key));
            if (i >= 0) callbacks.RemoveAt(i);
        }
    }

    /// <summary>Operations waiting for the frame loop; cleared on Engine.Reset.</summary>
    internal static class OperationQueue
    {
        static readonly List<Operation> pending = new List<Operation>();
        static OperationQueue()
        {
            Engine.Ticking += Tick;
            Engine.Resetting += () => pending.Clear();
        }

        public static void Add(Operation op) => pending.Add(op);

        static void Tick()
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var op in now)
            {
                if (op.IsDone) continue;
                if (op.Ready) Engine.Safe(op.Finish);
                else pending.Add(op);
            }
        }
    }

    /// <summary>
    /// Unity's untyped handle also offers Result and a Completed event. This one has neither, so a
    /// caller that needs the loaded object or a completion callback must keep the generic handle.
    /// </summary>
    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        internal readonly Operation op;
        internal AsyncOperationHandle(Operation op) { this.op = op; }
        public bool IsDone => op == null || op.IsDone;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public Exception OperationException => op?.OperationException;
        public Task<object> Task => op?.Task ?? System.Threading.Tasks.Task.FromResult<object>(null);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle other) => ReferenceEquals(op, other.op);
        public override bool Equals(object obj) => obj is AsyncOperationHandle h && Equals(h);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// This handle has fewer members than Unity's generic handle: it lacks Status,
    /// OperationException, Task, PercentComplete and WaitForCompletion. To read status, error or
    /// task, convert it to the untyped handle first.
    /// </summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly Operation op;
        internal AsyncOperationHandle(Operation op) { this.op = op; }
        public bool IsDone => op == null || op.IsDone;
        public TObject Result => op?.Result is TObject t ? t : default;
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var h = this; op?.AddCallback(value, () => value(h)); }
            remove { op?.RemoveCallback(value); }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.op);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle<TObject> other) => ReferenceEquals(op, other.op);
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    /// <summary>
    /// Unity's interface also declares InternalId, ProviderId, ResourceType, Dependencies and Data.
    /// This one declares PrimaryKey only, so code that reads any other member through the interface
    /// will not compile against it.
    /// </summary>
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
    }

    /// <summary>A location: a key registered with Engine.RegisterAsset.</summary>
    internal class ResourceLocation : IResourceLocation
    {
        public ResourceLocation(string key, Type type) { PrimaryKey = InternalId = key; ResourceType = type; }
        public string PrimaryKey { get; }
        public string InternalId { get; }
        public Type ResourceType { get; }
        public override string ToString() => PrimaryKey;
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        /// <summary>Done when every operation in the list is done; fails if any of them failed.</summary>
        public AsyncOperationHandle<IList<AsyncOperationHandle>> CreateGenericGroupOperation(List<AsyncOperationHandle> operations, bool releaseDependenciesOnFailure = false)
        {
            var list = new List<AsyncOperationHandle>(operations);
            return new AsyncOperationHandle<IList<AsyncOperationHandle>>(Operation.Later(() =>
            {
                var failed = list.FirstOrDefault(h => h.Status == AsyncOperationStatus.Failed);
                if (failed.op != null)
                {
                    if (releaseDependenciesOnFailure) foreach (var h in list) if (h.op != null) h.op.Released = true;
                    throw new Exception("A grouped operation failed: " + failed.OperationException?.Message);
                }
                return (IList<AsyncOperationHandle>)list;
            }, () => list.All(h => h.IsDone)));
        }
    }
}
