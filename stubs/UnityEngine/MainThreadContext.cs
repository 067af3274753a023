// Stand-in for Unity's main-thread synchronization context: an `await` in a script resumes on the
// frame loop (run once each frame after the coroutines), as it does in Unity.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    sealed class MainThreadContext : SynchronizationContext
    {
        internal static readonly MainThreadContext Instance = new MainThreadContext();
        static readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;

        internal static void Install() => SetSynchronizationContext(Instance);
        internal static void RunPosted()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--) Engine.Safe(() => work.callback(work.state));
        }
        internal static void Clear() { while (queue.TryDequeue(out _)) { } }
    }
}
