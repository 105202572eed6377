/*
 * Describes how one existing bin differs from its imported counterpart and renders that difference
 * as short text for the point-level summary. HasChanges treats any non-null New* value other than
 * NewCollectionPoint as a change.
 */
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using System.Text;

namespace zalnetec.awm.Waste.CollectionPoints.Synchronisation
{
    public class CollectionVatSynchronisationDiff
    {
        public int? NewVolume { get; set; }

        public int? NewCollectionsPerYear { get; set; }

        public Fraction NewFraction { get; set; }

        public CollectionTariff NewTariff { get; set; }

        public CollectionVat ExistingBin { get; set; }

        public CollectionPoint NewCollectionPoint{ get; set; }

        public bool HasChanges {
            get
            {
                return this.NewVolume != null ||
                    this.NewCollectionsPerYear != null ||
                    this.NewFraction != null ||
                    this.NewTariff != null;
            }
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();

            // ExistingBin must be set. The prefix uses the chip number and falls back to the bin's
            // name. With chip number 1234, NewVolume 240 and NewCollectionsPerYear 26, the result
            // is "#1234: +240L +26x ", trailing space included.
            if (!string.IsNullOrEmpty(this.ExistingBin.Chipnumber)) {
                str.AppendFormat("#{0}: ", this.ExistingBin.Chipnumber);
            }
            else {
                str.AppendFormat("#{0}: ", this.ExistingBin.Name);
            }

            if (NewVolume != null)
                str.AppendFormat("+{0}L ", NewVolume);
            if (NewCollectionsPerYear != null)
                str.AppendFormat("+{0}x ", NewCollectionsPerYear);
            if (NewFraction != null)
                str.AppendFormat("{0} ", NewFraction.Name);

            if (NewTariff != null)
                str.AppendFormat("{0} ", NewTariff.Name);

            return str.ToString();
        }
    }
}
