/*
 * Records one consumption value at a point in time for a tracking. Each setter passes the old and
 * new value to SetDirty before storing it and raising OnPropertyChanged.
 */
using Zalnetec.Library.Data.Layers;
using System;

namespace zalnetec.awm.Transport.Trackings
{
    public class EnergyConsumption : LayerObject
    {
        int trackingId = -1;
        DateTime time;
        double consumptionValue;

        public int TrackingId { get => trackingId; set { SetDirty(trackingId, value); trackingId = value; OnPropertyChanged(); } }

        public DateTime Time { get => time; set { SetDirty(time, value); time = value; OnPropertyChanged(); } }

        public double ConsumptionValue { get => consumptionValue; set { SetDirty(consumptionValue, value); consumptionValue = value; OnPropertyChanged(); } }
    }
}
