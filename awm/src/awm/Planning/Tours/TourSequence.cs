/*
 * Keeps one collection point's position in a tour's order, together with per-stop pickup details
 * and a validity window. Each property setter calls SetDirty with the old and new value before
 * storing, then raises a property notification. Only the Sequence setter, and only on a real
 * change of number, updates LastChange and raises SequenceChanged, so subscribers learn of
 * reordering. SetSequenceWithoutEvents writes the number while skipping the dirty marking,
 * LastChange and SequenceChanged, and keeps only the property notification.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using zalnetec.awm.Waste.CollectionPoints;
using System;

namespace zalnetec.awm.Planning.Tours
{
    /// <summary>
    /// Stellung eines Punktes auf der Tour.
    /// </summary>
    public class TourSequence : StateObject
    {
        /// <summary>
        /// Kennzeichnet Änderungen bei der Sequenz.
        /// </summary>
        public event Action<TourSequence> SequenceChanged;
        /// <summary>
        /// Verursacht durch Sequenzänderung
        /// </summary>
        protected void RaiseSequenceChanged()
        {
            // The event is raised only when a handler is attached; handlers receive this instance,
            // so one handler can serve many sequences.
            if (SequenceChanged != null)
            {
                SequenceChanged(this);
            }
        }

        private CollectionPoint point;
        private Tour tour;
        private int sequence;
        private Zennetia.SyraLor.LatLon pickupPosition = Zennetia.SyraLor.LatLon.Empty;
        private string binInfo = string.Empty;
        private string binIds = string.Empty;
        private string pickupPointDescription = string.Empty;

        /// <summary>
        /// The collection point is set only here, and Point has no setter, so it stays fixed for
        /// the instance's lifetime; null is not rejected, and ToString copes with it.
        /// </summary>
        public TourSequence(CollectionPoint point)
        {
            this.point = point;
        }

        /// <summary>
        /// Punkt im Netzwerk.
        /// </summary>
        public CollectionPoint Point
        {
            get { return point; }
        }

        /// <summary>
        /// Punkt auf einer Tour.
        /// </summary>
        public Tour Tour {
            get { return tour; }
            set {
                SetDirty(tour, value);
                tour = value;
                OnPropertyChanged("Tour");
            }
        }
        /// <summary>
        /// Reihenfolge im Netzwerk.
        /// </summary>
        public int Sequence
        {
            get
            {
                return sequence;
            }
            set
            {
                // The comparison must happen before the assignment, because afterwards the old
                // value is gone; setting 5 when it is already 5 still calls SetDirty and
                // OnPropertyChanged but neither stamps LastChange nor raises SequenceChanged.
                var sequenceChanged = sequence != value;
                SetDirty(sequence, value);
                sequence = value;
                if (sequenceChanged)
                {
                    // LastChange records local clock time, taken before listeners run, so handlers
                    // already see the new stamp.
                    LastChange = DateTime.Now;
                    RaiseSequenceChanged();
                }
                OnPropertyChanged("Sequence");
            }
        }

        public Zennetia.SyraLor.LatLon PickupPosition
        {
            get { return pickupPosition; }
            set { SetDirty(pickupPosition, value); pickupPosition = value; OnPropertyChanged("PickupPosition"); }
        }

        public string BinInfo
        {
            get { return binInfo; }
            set
            {
                SetDirty(binInfo, value); 
                binInfo = value; 
                OnPropertyChanged("BinInfo");
            }
        }

        public string BinIds
        {
            get { return binIds; }
            set
            {
                SetDirty(binIds, value);
                binIds = value;
                OnPropertyChanged("BinIds");
            }
        }

        public string PickupPointDescription
        {
            get { return pickupPointDescription; }
            set { SetDirty(pickupPointDescription, value); pickupPointDescription = value; OnPropertyChanged("PickupPointDescription"); }
        }

        /// <summary>
        /// Defaults to the moment the instance is constructed, not to a fixed date.
        /// </summary>
        private DateTime validFrom = DateTime.Now;
        public DateTime ValidFrom
        {
            get { return validFrom; }
            set { SetDirty(validFrom, value); validFrom = value; OnPropertyChanged("ValidFrom"); }
        }

        private DateTime? validUntil = null;
        public DateTime? ValidUntil
        {
            get { return validUntil; }
            set { SetDirty(validUntil, value); validUntil = value; OnPropertyChanged("ValidUntil"); }
        }

        private bool isInactive = false;
        public bool IsInactive
        {
            get { return isInactive; }
            set { SetDirty(isInactive, value); isInactive = value; OnPropertyChanged(nameof(IsInactive)); }
        }

        private string selectedIntervalsText;
        public string SelectedIntervalsText
        {
            get { return selectedIntervalsText; }
            set { SetDirty(selectedIntervalsText, value); selectedIntervalsText = value; OnPropertyChanged("SelectedIntervalsText"); }
        }

        public override string ToString()
        {
            // Sequence 3, address "Main St 1" and tour "A" give "3: Main St 1 in A"; a missing
            // point or tour simply drops that part.
            string result = Sequence.ToString() + ": ";
            if (point != null) { result += Point.Address; }
            if (tour != null) { result += " in " + Tour.Name; }
            return result;
        }

        /// <summary>
        /// Überträgt die Sequenz ohne Events (wie zB. LastChange) auszulösen.
        /// </summary>
        /// <param name="newSequence"></param>
        public void SetSequenceWithoutEvents(int newSequence)
        {
            // Writes the field directly, so the object is not marked dirty, LastChange is
            // untouched and SequenceChanged is not raised; only the Sequence property notification
            // fires, letting bindings refresh.
            sequence = newSequence;
            OnPropertyChanged(nameof(Sequence));
        }
    }
}
