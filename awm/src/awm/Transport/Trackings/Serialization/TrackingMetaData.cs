using System;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    /// <summary>
    /// One line of a tracking's accompanying day data: date, vehicle, tour and up to three dump
    /// weights in kilograms.
    /// </summary>
    public class TrackingMetaData
    {
        public DateTime Date { get; set; }

        public string VehiclePlate { get; set; }

        public string TourName { get; set; }

        public int Weight1 { get; set; }

        public int Weight2 { get; set; }

        public int Weight3 { get; set; }
    }
}
