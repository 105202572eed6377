/*
 * Ties one fraction to one dump location with an accepted amount, and each setter records the
 * change through SetDirty before raising PropertyChanged. When an entry is added to a
 * DumpLocation's list, that location sets Location on it. When the entry is removed, the location
 * clears Location again.
 */
using zalnetec.awm.Waste.Fractions;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Waste.DumpLocations
{ 
    /// <summary>
    /// Links one fraction to one dump location together with the amount accepted there; Location is
    /// kept up to date by DumpLocation.Fractions.
    /// </summary>
    public class FractionOnDumpLocation : LayerObject
    {
        private DumpLocation location;
        public DumpLocation Location
        {
            get { return this.location; }
            set
            {
                // SetDirty sees the old value because it runs before assignment; when DumpLocation
                // sets this on an added entry, it happens after the entry flags were cleared.
                this.SetDirty(this.location, value);
                this.location = value;
                this.OnPropertyChanged("Location");
            }
        }

        private Fraction fraction;
        public Fraction Fraction
        {
            get { return this.fraction; }
            set
            {
                this.SetDirty(this.fraction, value);
                this.fraction = value;
                this.OnPropertyChanged("Fraction");
            }
        }

        private DumpAmount acceptedAmount;
        public DumpAmount AcceptedAmount
        {
            get { return this.acceptedAmount; }
            set
            {
                this.SetDirty(this.acceptedAmount, value);
                this.acceptedAmount = value;
                this.OnPropertyChanged("AcceptedAmount");
            }
        }
    }
}
