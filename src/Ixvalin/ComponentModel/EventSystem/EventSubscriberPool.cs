/*
 * Keeps a map from each subscribing object to the EventSubscriberCollection built from its marked
 * methods, and blocks changes to that map while it is being enumerated. The map is static, so
 * every pool instance shares the same entries and Count, while the IsIterating flag belongs to
 * each instance. Enumerating sets the flag, and the pool itself must then be disposed to clear it.
 * Until then, Add, Remove and a second enumeration of the same pool throw
 * InvalidOperationException.
 */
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

        /// <summary>
        /// Keys are compared through ReferenceEqualityComparer.Instance instead of the key's own
        /// Equals and GetHashCode.
        /// </summary>
        private static readonly Dictionary<object, EventSubscriberCollection> Dictionary = new Dictionary<object, EventSubscriberCollection>(ReferenceEqualityComparer.Instance);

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

        /// <summary>
        /// Only way to clear IsIterating. The enumerator handed out is the dictionary's own, so
        /// disposing it, as foreach does, never reaches this method; wrapping the pool in a using
        /// block does.
        /// </summary>
        void IDisposable.Dispose()
        {
            IsIterating = false;
        }

        /// <summary>
        /// Throws if this pool is already being enumerated.
        /// </summary>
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

            // GetEventSubscribers runs before Dictionary.Add, so a subscriber with an unsupported
            // method throws and is not added. Adding the same object twice throws
            // ArgumentException from Dictionary.Add.
            Dictionary.Add(subscriber, subscriber.GetEventSubscribers(level));
        }

        public void Remove<T>([NotNull] T subscriber) where T : class
        {
            // The cast selects the object overload instead of calling this method again.
            Remove((object)subscriber);
        }

        public void Remove(object subscriber)
        {
            if (IsIterating)
                throw new InvalidOperationException();

            // Removing a subscriber that is not present does nothing.
            Dictionary.Remove(subscriber);
        }

        public bool Contains<T>([NotNull] T subscriber) where T : class
        {
            return Contains((object)subscriber);
        }

        /// <summary>
        /// Not guarded by IsIterating, so it can be called during enumeration.
        /// </summary>
        public bool Contains(object subscriber)
        {
            return Dictionary.ContainsKey(subscriber);
        }

        #endregion
    }
}
