// Stand-in for the Unity engine: the main thread's work queue (callbacks from background HTTP and file tasks).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityStub
{
    internal static class MainThread
    {
        private static int s_Id = Thread.CurrentThread.ManagedThreadId;
        private static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();

        internal static bool IsMain => Thread.CurrentThread.ManagedThreadId == s_Id;
        internal static void Claim() => s_Id = Thread.CurrentThread.ManagedThreadId;
        internal static void Post(Action a) => s_Queue.Enqueue(a);

        internal static void RunPending()
        {
            int n = s_Queue.Count;
            while (n-- > 0 && s_Queue.TryDequeue(out Action a))
            {
                try { a(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        internal static void Clear() { while (s_Queue.TryDequeue(out _)) { } }
    }
}
