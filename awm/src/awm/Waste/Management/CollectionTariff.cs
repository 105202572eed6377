/*
 * Plain data record for a collection tariff; unlike the other layer objects here, its
 * auto-properties neither mark the object dirty nor raise a change notification.
 */
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Waste.Management
{
    public class CollectionTariff : LayerObject
    {
        public Fraction Fraction { get; set; }

        public string Description { get; set; } = "";
        public string ExternalId { get; set; } = "";
        public string Code { get; set; } = "";
        public double CollectionsPerYear { get; set; }
        public BinType DefaultBinType { get; set; }
        public CollectionTariffConcurrentUsage ConcurrentUsage { get; set; }
    }
}
