/*
 * Wraps Collection<T> so that every insert, remove, set and clear going through its protected
 * hooks is followed by a CollectionChanged event. The event fires after the underlying list has
 * changed, so a handler already sees the new contents. Each event holds at most one item per list,
 * along with the index it was at.
 */
using System.Collections.Generic;

namespace Ixvalin.ComponentModel.Observable
{
    /// <summary>
    /// A list that raises CollectionChanged for every add, remove, replace and clear.
    /// </summary>
    public class ObservableCollection<T> : System.Collections.ObjectModel.Collection<T>, INotifyCollectionChanged
    {
        public ObservableCollection()
        {
        }

        /// <summary>
        /// The items are copied into a new List, so later changes to the source sequence do not
        /// show here.
        /// </summary>
        public ObservableCollection(IEnumerable<T> items)
            : base(new List<T>(items))
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, new[] { item }, null, index);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal, because afterwards the index holds its successor or
            // is out of range.
            var item = this[index];
            base.RemoveItem(index);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, null, new[] { item }, index);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            OnCollectionChanged(NotifyCollectionChangedAction.Replace, new[] { item }, new[] { old }, index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // A clear reports Reset with no item lists and index -1, so both starting indices come
            // out -1 and listeners must reread the whole collection.
            OnCollectionChanged(NotifyCollectionChangedAction.Reset, null, null, -1);
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, T[] newItems, T[] oldItems, int index)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, newItems, oldItems, index));
        }
    }
}
