/*
 * Record that ties one Vehicle to one Tour at a given time, stored as a layer object.
 */
using zalnetec.awm.Planning.Tours;
using Zalnetec.Library.Data.Layers;
using System;

namespace zalnetec.awm.Vehicles
{
    public class VehicleTourMapping : LayerObject
    {
        public Vehicle Vehicle { get; set; }
        public Tour Tour { get; set; }
        public DateTime Time { get; set; }
    }
}
