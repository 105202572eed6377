/*
 * Links a collection point, by its id, to a collection tariff for a validity period whose end date
 * is optional (nullable).
 */
using System;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste.CollectionPoints
{
  public class CollectionPointCollectionTariff
    : LayerObject
  {
    public int CollectionPointId { get; set; }

    public CollectionTariff CollectionTariff { get; set; }

    public DateTime ValidFrom { get; set; }

    public DateTime? ValidUntil { get; set; }
  }
}
