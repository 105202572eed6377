/*
 * Data shape for a collection event with weight, chip number, lifter, position, slip number and
 * error text. Vehicle and tour may be null.
 */
using System;

namespace zalnetec.awm.WebService.JsonObjects
{
    public class AwmTouchCollectionEvent
    {
        public double Weight { get; set; }
        public DateTime Time { get; set; }
        public int? VehicleId { get; set; }
        public string Chipnumber { get; set; }
        public bool IsValid { get; set; }
        public int Lifter { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public int? TourId { get; set; }
        public string SlipNumber { get; set; }
        public string Error { get; set; }
    }
}
