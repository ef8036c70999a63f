using System;
using System.Collections.Generic;

namespace IxvaLin.Core.Event
{
    /// <summary>
    /// Delivers named events to the registered listeners, in the order they registered. Listeners may register and
    /// unregister while an event is being delivered: one that unregisters gets no further call, one that registers
    /// gets the next event.
    /// </summary>
    public static class EventCenter
    {
        private static class Listeners<T>
        {
            internal static readonly List<IEventListener<T>> List = new List<IEventListener<T>>();
        }

        /// <summary>
        /// Sees every event raised, after its listeners.
        /// </summary>
        public static event Action<Event> EventHandler;

        public static void RegisterListener<T>(IEventListener<T> listener)
        {
            if (!Listeners<T>.List.Contains(listener))
            {
                Listeners<T>.List.Add(listener);
            }
        }

        public static void UnRegisterListener<T>(IEventListener<T> listener)
        {
            Listeners<T>.List.Remove(listener);
        }

        public static void RaiseEvent(object sender, string name)
        {
            Raise(new Event<string>(sender, name, null));
        }

        public static void RaiseEvent<TSender, TData>(TSender sender, string name, TData data)
        {
            Raise(new Event<string>(sender, name, data));
        }

        private static void Raise(Event<string> @event)
        {
            Debug.LogFormat("Event: {0}", @event);

            foreach (IEventListener<string> listener in Listeners<string>.List.ToArray())
            {
                if (!Listeners<string>.List.Contains(listener))
                {
                    continue;
                }

                try
                {
                    listener.Invoke(@event);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (EventHandler != null)
            {
                foreach (Action<Event> handler in EventHandler.GetInvocationList())
                {
                    try
                    {
                        handler(@event);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
