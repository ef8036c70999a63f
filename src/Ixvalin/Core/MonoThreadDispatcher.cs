/*
 * Queues actions from any thread and runs them on the Unity main thread in the dispatcher's
 * Update. Init must run first, on the main thread, to create the hidden host object. Dispatch
 * throws until then, and again after the host is destroyed, which also drops any queued actions.
 */
namespace IxvaLin.Core
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Mono thread dispatcher.
    /// </summary>
    public class MonoThreadDispatcher : MonoBehaviour
    {
        private static readonly object _lock = new object();
        private static MonoThreadDispatcher _dispatcher;
        private static bool _initialized;

        protected static event Action Events;

        private void Update()
        {
            // This read outside the lock is only a cheap test; the lock then guards the
            // take-and-clear.
            if (Events != null)
            {
                lock (_lock)
                {
                    // Taken and cleared before running, so an action dispatched by one of them
                    // waits for the next Update instead of being cleared.
                    Action events = Events;
                    Events = null;
                    // Actions run while the lock is held, so a Dispatch from another thread blocks
                    // until they finish. If one throws, the actions after it in the chain do not
                    // run, and because Events is already cleared they are not kept.
                    events();
                }
            }
        }

        public static void Dispatch(Action action)
        {
            if (!_initialized)
            {
                throw new Exception("Dispatcher hasn't been initialized yet");
            }

            lock (_lock)
            {
                Events += action;
            }
        }

        public static void Init()
        {
            if (_dispatcher)
            {
                return;
            }
            
            _dispatcher = new GameObject(typeof(MonoThreadDispatcher).Name) { hideFlags = HideFlags.HideAndDontSave }.AddComponent<MonoThreadDispatcher>();
            _initialized = true;            
        }

        private void OnDestroy()
        {
            _dispatcher = null;
            _initialized = false;
            Events = null;
        }
    }
}
