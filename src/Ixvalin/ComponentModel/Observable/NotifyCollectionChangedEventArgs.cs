/*
 * Carries one collection change to listeners: the action, the new and old item lists, and a
 * starting index that is kept only for a list that is present.
 */
using System;
using System.Collections;

namespace Ixvalin.ComponentModel.Observable
{
    /// <summary>
    /// What changed in a collection: the items added or removed and where.
    /// </summary>
    public class NotifyCollectionChangedEventArgs : EventArgs
    {
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList newItems, IList oldItems, int index)
        {
            Action = action;
            NewItems = newItems;
            OldItems = oldItems;
            // Without new items, as in a Remove or Reset, NewStartingIndex is -1 whatever index is
            // passed; a Remove at 3 gives NewStartingIndex -1 and OldStartingIndex 3.
            NewStartingIndex = newItems == null ? -1 : index;
            OldStartingIndex = oldItems == null ? -1 : index;
        }

        public NotifyCollectionChangedAction Action { get; private set; }

        public IList NewItems { get; private set; }

        public IList OldItems { get; private set; }

        public int NewStartingIndex { get; private set; }

        public int OldStartingIndex { get; private set; }
    }
}
