using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace zalnetec.awm.Data.Collections
{
    /// <summary>
    /// Dieser Wrapper greift das remove-event der <see cref="BindingList{T}"/>-Klasse ab und feuert zusätzlich ein Event dazu das ein beliebiger Consumer abonnieren kann.
    /// Somit können Objaktspezifische Befehle aufgerufen werden bevor das Objekt tatsächlich gelöscht wird, ohne die eigentliche Klasse anzupassen.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BindingListWrapper<T> : BindingList<T>
    {
        public event EventHandler<ListChangedEventArgs> BeforeRemove;

        public BindingListWrapper()
        {

        }

        public BindingListWrapper(IList<T> items)
            :base(items)
        {

        }

        /// <summary>
        /// BeforeRemove fires while the item is still in the list at index, so handlers can still
        /// read it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (this.BeforeRemove != null)
            {
                this.BeforeRemove(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
            }

            // Without a WPF application, such as in tests or services, the removal runs directly
            // on the calling thread.
            if (System.Windows.Application.Current != null)
            {
                // Execute on the WPF Dispatcher since it could throw an error if not.
                System.Windows.Application.Current.Dispatcher.Invoke(() => base.RemoveItem(index));
            }
            else
            {
                base.RemoveItem(index);
            }
        }
    }
}
