/*
 * A list of IKey items that can be found and removed by a string key, matched with the comparer
 * given to the constructor, and that raises CollectionChanged by overriding the protected hooks of
 * Collection<T>. The bulk, filter and reorder helpers call the public Add, Insert, Remove and
 * RemoveAt, so each single step raises its own event. Key lookups scan the list in order,
 * duplicate keys are not rejected, and the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace NorvoTix.MapKit.Shared
{
    public class KeyedCollection<T> : Collection<T>, INotifyCollectionChanged where T : IKey
    {
        private readonly IEqualityComparer<string> _comparer;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public KeyedCollection(IEqualityComparer<string> comparer)
        {
            _comparer = comparer;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items) Add(item);
        }

        public void Clear(Type type)
        {
            int i = 0;
            // The index only advances when nothing is removed, because RemoveAt shifts the next
            // item into slot i. The type must match exactly, so subclasses of it stay.
            while (i < Count)
            {
                if (this[i].GetType() == type)
                    RemoveAt(i);
                else
                    i++;
            }
        }

        public void Clear(Func<T, bool> filterFunc)
        {
            int i = 0;
            while (i < Count)
            {
                if (filterFunc(this[i]))
                    RemoveAt(i);
                else
                    i++;
            }
        }

        public void MoveUp(T item)
        {
            int index = IndexOf(item);
            // IndexOf gives -1 for an absent item, so this skips both that case and the first
            // item.
            if (index > 0)
            {
                Remove(item);
                Insert(index - 1, item);
            }
        }

        public void MoveDown(T item)
        {
            int index = IndexOf(item);
            if (index < Count - 1)
            {
                // After removal the later items shift left, so inserting at index + 1 puts the
                // item after its former successor: in [a,b,c], moving a gives [b,c] and then
                // [b,a,c].
                Remove(item);
                Insert(index + 1, item);
            }
        }

        public void MoveToUp(T item)
        {
            if (Contains(item))
            {
                Remove(item);
                Insert(0, item);
            }
        }

        public void MoveToBottom(T item)
        {
            if (Contains(item))
            {
                Remove(item);
                Add(item);
            }
        }

        public T this[string key]
        {
            get
            {
                // Checking first makes a missing key throw KeyNotFoundException rather than the
                // InvalidOperationException that First would throw.
                if (!Contains(key))
                {
                    throw new KeyNotFoundException();
                }
                return this.First(item => _comparer.Equals(item.GetKey(), key));
            }
        }

        public bool Contains(string key)
        {
            return this.Any(item => _comparer.Equals(item.GetKey(), key));
        }

        public void Remove(string key)
        {
            // Only the first item with the key is removed, and a missing key throws.
            Remove(this[key]);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal so the event carries it and its old index.
            var item = this[index];
            base.RemoveItem(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            var oldItem = this[index];
            base.SetItem(index, item);

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }
    }
}
