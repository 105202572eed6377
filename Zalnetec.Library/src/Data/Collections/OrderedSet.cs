using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalnetec.Library.Data.Collections
{
    /// <summary>
    /// A set kept sorted by a comparison. Items that compare as 0 count as the same item: adding
    /// one replaces the item already held, and Contains finds it.
    /// </summary>
    public class OrderedSet<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly IComparer<T> comparer;

        public OrderedSet(Comparison<T> comparison)
        {
            comparer = Comparer<T>.Create(comparison);
        }

        public int Count => items.Count;

        /// <summary>
        /// Adds the item; returns false when an equal item was replaced.
        /// </summary>
        public bool Add(T item)
        {
            int index = items.BinarySearch(item, comparer);
            if (index >= 0)
            {
                items[index] = item;
                return false;
            }
            items.Insert(~index, item);
            return true;
        }

        public bool Contains(T item)
        {
            return items.BinarySearch(item, comparer) >= 0;
        }

        public bool Remove(T item)
        {
            int index = items.BinarySearch(item, comparer);
            if (index < 0) return false;
            items.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// The smallest item; throws when the set is empty.
        /// </summary>
        public T GetFirst()
        {
            if (items.Count == 0) throw new InvalidOperationException("The set is empty.");
            return items[0];
        }

        /// <summary>
        /// Removes and returns the smallest item; throws when the set is empty.
        /// </summary>
        public T RemoveFirst()
        {
            T first = GetFirst();
            items.RemoveAt(0);
            return first;
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
