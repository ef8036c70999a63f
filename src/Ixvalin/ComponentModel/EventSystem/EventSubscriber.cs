using System;
using System.Collections;
using UnityEngine;

namespace Ixvalin.ComponentModel.EventSystem
{
    /// <summary>
    /// One callback bound to one command or event (or a whole enum type); the collection asks it
    /// whether it matches before calling Notify.
    /// </summary>
    internal abstract class EventSubscriber
    {
        protected EventSubscriber(EventCallbackAttribute attribute)
        {
            Attribute = attribute;
        }

        public EventCallbackAttribute Attribute { get; private set; }

        public bool Matches(EventArgs args)
        {
            return Attribute.Matches(args.Event);
        }

        public abstract void Notify(EventArgs args);
    }

    internal sealed class EventCallbackSubscriber : EventSubscriber
    {
        private readonly Action<EventArgs> _callback;

        public EventCallbackSubscriber(EventCallbackAttribute attribute, Action callback)
            : base(attribute)
        {
            _callback = args => callback();
        }

        public EventCallbackSubscriber(EventCallbackAttribute attribute, Action<EventArgs> callback)
            : base(attribute)
        {
            _callback = callback;
        }

        public EventCallbackSubscriber(EventCallbackAttribute attribute, Action<object> callback)
            : base(attribute)
        {
            _callback = args => callback(args.Data);
        }

        public EventCallbackSubscriber(EventCallbackAttribute attribute, Func<IEnumerator> coroutine, MonoBehaviour target)
            : base(attribute)
        {
            _callback = args => Start(target, () => coroutine());
        }

        public EventCallbackSubscriber(EventCallbackAttribute attribute, Func<EventArgs, IEnumerator> coroutine, MonoBehaviour target)
            : base(attribute)
        {
            _callback = args => Start(target, () => coroutine(args));
        }

        public EventCallbackSubscriber(EventCallbackAttribute attribute, Func<object, IEnumerator> coroutine, MonoBehaviour target)
            : base(attribute)
        {
            _callback = args => Start(target, () => coroutine(args.Data));
        }

        /// <summary>
        /// A coroutine callback runs on its subscriber, so it stops with it; a subscriber that is
        /// destroyed or inactive cannot run one and is skipped.
        /// </summary>
        private static void Start(MonoBehaviour target, Func<IEnumerator> coroutine)
        {
            if (!target || !target.gameObject.activeInHierarchy)
                return;

            target.StartCoroutine(coroutine());
        }

        public override void Notify(EventArgs args)
        {
            _callback(args);
        }
    }

    /// <summary>
    /// The callbacks of one listener, found once when it subscribes.
    /// </summary>
    internal sealed class EventSubscriberCollection
    {
        private readonly EventSubscriber[] _subscribers;

        public EventSubscriberCollection(EventSubscriber[] subscribers)
        {
            _subscribers = subscribers;
        }

        public int Count
        {
            get { return _subscribers.Length; }
        }

        public void Notify(EventArgs args)
        {
            foreach (var subscriber in _subscribers)
            {
                if (subscriber.Matches(args))
                    subscriber.Notify(args);
            }
        }
    }
}
