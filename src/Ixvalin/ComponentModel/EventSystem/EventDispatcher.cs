using System;
using System.Collections.Generic;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;

namespace Ixvalin.ComponentModel.EventSystem
{
    /// <summary>
    /// Delivers commands and events to every subscribed listener's [EventCallback] methods.
    /// TriggerEvent and SendCommand deliver at once; QueueEvent delivers in order once a frame;
    /// ScheduleEvent delivers after a delay. The pool refuses changes while a delivery iterates
    /// it, so subscriptions made meanwhile, and commands or events sent at once from inside a
    /// callback, wait until the current delivery ends.
    /// </summary>
    public static class EventDispatcher
    {
        private static readonly EventSubscriberPool Pool = new EventSubscriberPool();
        private static readonly List<Action> PendingChanges = new List<Action>();
        private static readonly Queue<EventArgs> PendingDeliveries = new Queue<EventArgs>();
        private static readonly Queue<EventArgs> Queued = new Queue<EventArgs>();
        private static readonly List<KeyValuePair<float, EventArgs>> Scheduled = new List<KeyValuePair<float, EventArgs>>();
        private static EventRunner _runner;

        public static void SubscribeListener<T>(T listener, BindingLevel level) where T : class
        {
            if (Pool.IsIterating)
            {
                PendingChanges.Add(() => SubscribeListener(listener, level));
                return;
            }

            if (!Pool.Contains(listener))
                Pool.Add(listener, level);
        }

        public static void UnsubscribeListener<T>(T listener) where T : class
        {
            if (Pool.IsIterating)
            {
                PendingChanges.Add(() => UnsubscribeListener(listener));
                return;
            }

            Pool.Remove(listener);
        }

        public static void SendCommand<T>(this ICommander<T> sender, T command)
        {
            Deliver(new EventArgs(sender, command, null));
        }

        public static void SendCommand<T>(this ICommander<T> sender, T command, object data)
        {
            Deliver(new EventArgs(sender, command, data));
        }

        public static void TriggerEvent<T>(this IEventSource<T> source, T @event)
        {
            Deliver(new EventArgs(source, @event, null));
        }

        public static void TriggerEvent<T>(this IEventSource<T> source, T @event, object data)
        {
            Deliver(new EventArgs(source, @event, data));
        }

        public static void QueueEvent<T>(this IEventSource<T> source, T @event)
        {
            QueueEvent(source, @event, null);
        }

        public static void QueueEvent<T>(this IEventSource<T> source, T @event, object data)
        {
            EnsureRunner();
            Queued.Enqueue(new EventArgs(source, @event, data));
        }

        public static void ScheduleEvent<T>(this IEventSource<T> source, T @event, float delay)
        {
            ScheduleEvent(source, @event, delay, null);
        }

        public static void ScheduleEvent<T>(this IEventSource<T> source, T @event, float delay, object data)
        {
            EnsureRunner();
            Scheduled.Add(new KeyValuePair<float, EventArgs>(Time.time + delay, new EventArgs(source, @event, data)));
        }

        private static void Deliver(EventArgs args)
        {
            PendingDeliveries.Enqueue(args);
            if (Pool.IsIterating)
                return;

            while (PendingDeliveries.Count > 0)
            {
                var next = PendingDeliveries.Dequeue();
                using (Pool)
                {
                    foreach (var collection in Pool)
                    {
                        try
                        {
                            collection.Notify(next);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }

                var changes = PendingChanges.ToArray();
                PendingChanges.Clear();
                foreach (var change in changes)
                    change();
            }
        }

        private static void EnsureRunner()
        {
            if (_runner)
                return;

            var go = new GameObject("EventDispatcher") { hideFlags = HideFlags.HideInHierarchy };
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<EventRunner>();
        }

        /// <summary>
        /// Delivers the events queued before this frame's turn, in order; events queued by their
        /// callbacks wait for the next frame. Scheduled events whose time has come go with them.
        /// </summary>
        private static void Update()
        {
            for (var count = Queued.Count; count > 0 && Queued.Count > 0; count--)
                Deliver(Queued.Dequeue());

            var due = Scheduled.FindAll(pair => pair.Key <= Time.time);
            Scheduled.RemoveAll(pair => pair.Key <= Time.time);
            foreach (var pair in due)
                Deliver(pair.Value);
        }

        /// <summary>
        /// The hidden runner; once it is gone (the scene torn down) nothing waiting is delivered.
        /// </summary>
        private sealed class EventRunner : MonoBehaviour
        {
            private void Update()
            {
                EventDispatcher.Update();
            }

            private void OnDestroy()
            {
                if (_runner != this)
                    return;

                Queued.Clear();
                Scheduled.Clear();
            }
        }
    }
}
