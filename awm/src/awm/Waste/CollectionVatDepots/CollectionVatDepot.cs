/*
 * Location that owns a bindable list of collection vats. The Vats setter wires the list's events
 * so that every vat added is linked back to this depot and detached from its collection point, and
 * a vat about to be removed loses its depot link. Each list change, and the assignment of a new
 * list, marks the depot as having dirty components and raises PropertyChanged for "Vats".
 */
using System;
using System.ComponentModel;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Data.Collections;

namespace zalnetec.awm.Waste.CollectionVatDepots
{
    [Serializable, Zalnetec.Library.Data.FriendlyName("Das", "Behälterlager", "Die", "Behälterlager")]
    public class CollectionVatDepot : Location
    {
        public CollectionVatDepot()
        {
            // Goes through the property setter, so the event handlers are attached to the initial
            // list as well.
            this.Vats = new BindingListWrapper<CollectionVat>();
        }

        private BindingListWrapper<CollectionVat> vats;
        [Browsable(false)]
        public virtual BindingListWrapper<CollectionVat> Vats
        {
            get { return this.vats; }
            set
            {
                this.vats = value;
                // BeforeRemove fires while the vat is still at NewIndex, which is the only point
                // where it can be read to clear its back reference.
                this.vats.BeforeRemove += delegate(object sender, ListChangedEventArgs args)
                {
                    this.vats[args.NewIndex].CollectionVatDepot = null;
                    this.HasDirtyComponents = true;
                };
                this.vats.ListChanged += delegate(object sender, ListChangedEventArgs args)
                {
                    // Only additions set the back reference; every other change type just marks
                    // the depot dirty and raises the notification.
                    if (args.ListChangedType == ListChangedType.ItemAdded)
                    {
                        CollectionVat newVat = this.vats[args.NewIndex];
                        newVat.CollectionVatDepot = this;
                        // A vat added to a depot no longer belongs to a collection point.
                        newVat.CollectionPoint = null;
                    }

                    this.HasDirtyComponents = true;
                    this.OnPropertyChanged("Vats");
                };
                // Assigning a whole new list counts as a change on its own.
                this.HasDirtyComponents = true;
                this.OnPropertyChanged("Vats");
            }
        }
    }
}
