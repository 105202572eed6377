using System.Collections.Generic;
using System.ComponentModel;

namespace Zalnetec.Library.Data.Collections
{
    /// <summary>
    /// A BindingList that also keeps a count of its items by hash, so that FastContains answers
    /// without scanning the list, and that adds many items with one Reset notification.
    /// </summary>
    public class FastBindingList<T> : BindingList<T>
    {
        private readonly Dictionary<T, int> counts = new Dictionary<T, int>();

        public FastBindingList()
        {
        }

        public bool FastContains(T item)
        {
            return item != null && counts.ContainsKey(item);
        }

        /// <summary>
        /// Adds the items in order; listeners get a single Reset instead of one event per item.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            bool raise = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            try
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                RaiseListChangedEvents = raise;
            }
            if (raise)
            {
                ResetBindings();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Count(item, 1);
        }

        protected override void SetItem(int index, T item)
        {
            Count(this[index], -1);
            base.SetItem(index, item);
            Count(item, 1);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            Count(item, -1);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            counts.Clear();
        }

        private void Count(T item, int delta)
        {
            if (item == null) return;
            counts.TryGetValue(item, out int n);
            n += delta;
            if (n > 0) counts[item] = n;
            else counts.Remove(item);
        }
    }
}
