/*
 * Keeps a list of items that can be looked up by their string key through a chosen comparer, and
 * raises a change event for every insert, removal, replacement and clear. Key lookups scan the
 * list in order, so the first item with a matching key wins and duplicate keys are allowed. The
 * filtered clears and the reordering helpers work through the base Collection's Insert, RemoveAt
 * and Remove, so each step raises its own event rather than one batched event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoTix.MapKit.Shared
{
    public class KeyedCollection<T> : Collection<T>, INotifyCollectionChanged where T : IKey
    {
        /// <summary>
        /// Decides key equality for the string indexer, Contains and Remove by key; the
        /// parameterless constructor uses ordinal, case-sensitive comparison.
        /// </summary>
        private IEqualityComparer<string> comparer;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public KeyedCollection()
            : this(StringComparer.Ordinal)
        {
        }

        public KeyedCollection(IEqualityComparer<string> comparer)
        {
            this.comparer = comparer;
        }

        public T this[string key] 
        {
            get
            {
                // Scans the list twice: once to throw KeyNotFoundException when no key matches,
                // then again to return the earliest match.
                if (!Contains(key)) throw new KeyNotFoundException();
                return this.First(item => comparer.Equals(item.GetKey(), key));
            }
        }

        public bool Contains(string key)
        {
            return this.Any(item => comparer.Equals(item.GetKey(), key));
        }

        public void Remove(string key)
        {
            // Removes only the first item with that key, and throws KeyNotFoundException if there
            // is none.
            Remove(this[key]);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void Clear(Type type)
        {
            // The index advances only when nothing is removed, because RemoveAt shifts later items
            // down; in [A, A, B], clearing type A removes at index 0 twice, then steps past B.
            for(int i = 0; i < this.Count;)
            {
                // Matches the exact runtime type, so instances of derived types stay.
                if(this[i].GetType() == type)
                {
                    this.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        public void Clear(Func<T, bool> filterFunc)
        {
            for (int i = 0; i < this.Count; )
            {
                if (filterFunc(this[i]))
                {
                    this.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        public void MoveUp(T item)
        {
            var searchPos = IndexOf(item);
            if (searchPos > 0)
            {
                // Raises a Remove event and then an Add event, not a Move; an item at index 2 is
                // removed and then inserted at 1.
                Remove(item);
                Insert(searchPos - 1, item);
            }
        }

        public void MoveDown(T item)
        {
            var searchPos = IndexOf(item);
            // An item that is not in the list (index -1) or is already last is left in place.
            if (searchPos >= 0 && searchPos < this.Count - 1)
            {
                Remove(item);
                Insert(searchPos + 1, item);
            }
        }

        public void MoveToUp(T item)
        {
            if (this.Contains(item))
            {
                // If the item appears more than once, only its first occurrence is moved.
                Remove(item);
                Insert(0, item);
            }
        }

        public void MoveToBottom(T item)
        {
            if (this.Contains(item))
            {
                Remove(item);
                Add(item);
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Sends Reset because the removed items are no longer available after the base clear.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            // Captured before the removal, since afterwards this index holds the next item.
            var removedItem = this[index];

            base.RemoveItem(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem, index));
        }

        protected override void SetItem(int index, T item)
        {
            var replaced = this[index];
            base.SetItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, replaced, index));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Reads the handler once, so the null check and the call both see the same delegate.
            var temp = CollectionChanged;
            if (temp != null)
            {
                temp(this, e);
            }
        }
    }
}
