/*
 * Pairs a bin number with a dump location; both setters pass the old and new value to SetDirty
 * before storing and then raise a change notification.
 */
using zalnetec.awm.Waste.DumpLocations;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Hat ein <see cref="CollectionVat"/> mehrere Kleinbehälter, so lässt sich für jeden dieser Kleinbehälter in einem <see cref="DumpLocation"/> eine individuelle Entladezeit hinterlegen.
    /// </summary>
    [FriendlyName("Die", "Entladestellenzuordnung", "Die", "Entladestellenzuordnungen")]
    public sealed class BinDumpLocation : LayerObject
    {
        public int BinId
        {
            get { return binId; }
            set
            {
                this.SetDirty(binId, value);
                binId = value;
                this.OnPropertyChanged("BinId");
            }
        }
        private int binId;

        public DumpLocation DumpLocation
        {
            get { return dumpLocation; }
            set
            {
                this.SetDirty(dumpLocation, value);
                dumpLocation = value;
                this.OnPropertyChanged("DumpLocation");
            }
        }
        private DumpLocation dumpLocation;

        public override string ToString()
        {
            // Reads the location's name directly, so DumpLocation must be set first or a
            // NullReferenceException is thrown; the bin number follows the "#".
            return $"Entladestelle „{dumpLocation.Name}“ für Behälter #{binId}";
        }
    }
}
