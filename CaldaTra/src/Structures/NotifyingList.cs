using System;
using System.Collections;
using System.Collections.Generic;

namespace CaldaTra.Structures
{
    /// <summary>
    /// A list that raises OnCollectionModified after every change, so controls bound to it
    /// (ItemsSource) can rebuild the children that show its items.
    /// </summary>
    public class NotifyingList<T> : IList<T>, IList, INotifyingCollection
    {
        private readonly List<T> items;

        public event EventHandler<CollectionModifiedEventArgs> OnCollectionModified;

        public NotifyingList()
        {
            items = new List<T>();
        }

        public NotifyingList(IEnumerable<T> collection)
        {
            items = new List<T>(collection);
        }

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { return items[index]; }
            // The event is raised even when the new value equals the old one.
            set
            {
                items[index] = value;
                RaiseModified(CollectionModificationType.Replaced, index);
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            // After Add, the new item's index is Count - 1.
            RaiseModified(CollectionModificationType.Inserted, items.Count - 1);
        }

        /// <summary>
        /// Adds all items with a single notification.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            items.AddRange(collection);
            // Bulk changes pass index -1, so handlers must rebuild rather than use the index. An
            // empty collection still raises the event.
            RaiseModified(CollectionModificationType.AddRange, -1);
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            RaiseModified(CollectionModificationType.Inserted, index);
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            // This goes through RemoveAt, so one Removed event carries the index the item had.
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            RaiseModified(CollectionModificationType.Removed, index);
        }

        /// <summary>
        /// Removes every given item that is in the list, with a single notification.
        /// </summary>
        public void RemoveCollection(IEnumerable<T> collection)
        {
            // Each given item removes its first match only. Absent items are skipped, and the
            // event is raised even if nothing was removed.
            foreach (T item in collection)
            {
                items.Remove(item);
            }
            RaiseModified(CollectionModificationType.RemovedMultiple, -1);
        }

        public void Clear()
        {
            items.Clear();
            RaiseModified(CollectionModificationType.Cleared, -1);
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // This is List's own enumerator, so changing the list while enumerating throws
            // InvalidOperationException.
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        private void RaiseModified(CollectionModificationType type, int index)
        {
            // Handlers run synchronously after the change and see the list in its new state.
            OnCollectionModified?.Invoke(this, new CollectionModifiedEventArgs(type, index));
        }

        #region IList
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => ((ICollection)items).SyncRoot;

        object IList.this[int index]
        {
            get { return this[index]; }
            // A value that is not a T throws InvalidCastException.
            set { this[index] = (T)value; }
        }

        int IList.Add(object value)
        {
            Add((T)value);
            return items.Count - 1;
        }

        bool IList.Contains(object value)
        {
            // null never matches here, because the type test fails for null. These IList methods
            // therefore ignore a null item even when the list holds one.
            return value is T item && Contains(item);
        }

        int IList.IndexOf(object value)
        {
            return value is T item ? IndexOf(item) : -1;
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T item)
            {
                Remove(item);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }
        #endregion
    }
}
