using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// A collection of items for an <see cref="OverlayItemsControl"/>.  This collection is 
    /// an observable collection that sends notifications when the items in the collection change.
    /// </summary>
    public sealed class OverlayItemsCollection : ObservableCollection<object>, IList, ICollection<object>
    {
        /// <summary>
        /// Creates a new instance of an <see cref="OverlayItemsCollection"/>.
        /// </summary>
        internal OverlayItemsCollection()
        {

        }

        /// <summary>
        /// The explicit interface members report the same flag as the public property. Callers that
        /// use the collection through IList see the lock while a source is bound.
        /// </summary>
        bool IList.IsReadOnly { get { return IsReadOnly; } }

        bool ICollection<object>.IsReadOnly { get { return IsReadOnly; } }

        /// <summary>
        /// Gets a value indicating whether the collection can only be changed internally.
        /// </summary>
        public bool IsReadOnly { get; internal set; }

        /// <summary>
        /// This is true only inside the *Internal methods. It lets the control change a read-only
        /// collection while user code still gets an exception.
        /// </summary>
        private bool IsInternalCall { get; set; }

        /// <summary>
        /// Items are written straight into the backing list, so InsertItem's checks and per-item
        /// events are skipped. One Add event is raised for the whole batch, starting at the old
        /// count. For example, with 3 items present and 2 added, the event carries 2 items at index
        /// 3. A null item throws part way through: items added before it stay in the list, and no
        /// event is raised.
        /// </summary>
        internal void AddRange(System.Collections.IEnumerable source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            int startingIndex = 0;
            int oldCount = Count;

            foreach (var item in source)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("Item", "Null items not allowed in OverlayItemsCollection");
                }
                Items.Add(item);
            }
            var list = new List<object>(startingIndex);
            foreach (var it in source) list.Add(it);

            // Now raise the event for a range addition.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list, oldCount));
        }

        /// <summary>
        /// Add still goes through the InsertItem override, so a null item is rejected even on this
        /// internal path.
        /// </summary>
        internal void AddInternal(object item)
        {
            IsInternalCall = true;
            Add(item);
            IsInternalCall = false;
        }

        /// <summary>
        /// This calls the base directly, so neither the null check nor the write check runs.
        /// </summary>
        internal void InsertInternal(int index, object item)
        {
            IsInternalCall = true;
            base.InsertItem(index, item);
            IsInternalCall = false;
        }

        internal void MoveInternal(int oldIndex, int newIndex)
        {
            IsInternalCall = true;
            base.MoveItem(oldIndex, newIndex);
            IsInternalCall = false;
        }

        internal void RemoveAtInternal(int index)
        {
            IsInternalCall = true;
            base.RemoveItem(index);
            IsInternalCall = false;
        }

        internal void RemoveInternal(object item)
        {
            // The index is looked up before the flag is set, so only the removal itself runs as an
            // internal call.
            var index = IndexOf(item);
            IsInternalCall = true;
            base.RemoveItem(index);
            IsInternalCall = false;
        }

        internal void ClearInternal()
        {
            IsInternalCall = true;
            // This goes through the ClearItems override. The flag set above is what lets it pass
            // the read-only check.
            ClearItems();
            IsInternalCall = false;
        }

        /// <summary>
        /// Implementation to insert item  
        /// </summary>
        /// <param name="index">The index at which to insert.</param>
        /// <param name="item">The item to insert.</param>
        protected override void InsertItem(int index, object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            CheckCanWriteAndRaiseExceptionIfNecessary();
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Moves an item to a new index.
        /// </summary>
        /// <param name="oldIndex">The current index of the item.</param>
        /// <param name="newIndex">The new index of the item.</param>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            CheckCanWriteAndRaiseExceptionIfNecessary();
            base.MoveItem(oldIndex, newIndex);
        }

        /// <summary>
        /// Removes the item at the given index.
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
        protected override void RemoveItem(int index)
        {
            CheckCanWriteAndRaiseExceptionIfNecessary();
            base.RemoveItem(index);
        }

        /// <summary>
        /// Replaces the item at the given index.
        /// </summary>
        /// <param name="index">The index of the item to replace.</param>
        /// <param name="item">The new item.</param>
        protected override void SetItem(int index, object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            CheckCanWriteAndRaiseExceptionIfNecessary();
            base.SetItem(index, item);
        }

        /// <summary>
        /// Clears all items
        /// </summary>
        protected override void ClearItems()
        {
            CheckCanWriteAndRaiseExceptionIfNecessary();
            base.ClearItems();
        }

        private void CheckCanWriteAndRaiseExceptionIfNecessary()
        {
            // Writes are refused only when a source is bound and the call did not come from this
            // library.
            if (IsReadOnly && !IsInternalCall) // read only and not called by us
                throw new InvalidOperationException("Collection is in non writeable mode");
        }
    }
}
