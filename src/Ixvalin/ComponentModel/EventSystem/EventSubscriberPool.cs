namespace Ixvalin.ComponentModel.EventSystem
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using JetBrains.Annotations;

    using Observable;

    internal sealed class EventSubscriberPool : IDisposable, IEnumerable<EventSubscriberCollection>
    {
        #region Readonly & Static Fields

        private static readonly Dictionary<int, EventSubscriberCollection> Dictionary = new Dictionary<int, EventSubscriberCollection>();

        #endregion

        #region Constructors

        public EventSubscriberPool()
        {
        }

        #endregion

        #region Properties

        public bool IsIterating { get; private set; }

        public int Count
        {
            get { return Dictionary.Count; }
        }

        #endregion

        #region Public Methods

        void IDisposable.Dispose()
        {
            IsIterating = false;
        }

        IEnumerator<EventSubscriberCollection> IEnumerable<EventSubscriberCollection>.GetEnumerator()
        {
            if (IsIterating)
                throw new InvalidOperationException();

            IsIterating = true;
            return Dictionary.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<EventSubscriberCollection>)this).GetEnumerator();
        }

        public void Add<T>([NotNull] T subscriber, BindingLevel level) where T : class
        {
            if (IsIterating)
                throw new InvalidOperationException();

            Dictionary.Add(subscriber.GetHashCode(), subscriber.GetEventSubscribers(level));
        }

        public void Remove<T>([NotNull] T subscriber) where T : class
        {
            Remove(subscriber.GetHashCode());
        }

        public void Remove(int hash)
        {
            if (IsIterating)
                throw new InvalidOperationException();

            Dictionary.Remove(hash);
        }

        public bool Contains<T>([NotNull] T subscriber) where T : class
        {
            return Contains(subscriber.GetHashCode());
        }

        public bool Contains(int hash)
        {
            return Dictionary.ContainsKey(hash);
        }

        #endregion
    }
}
