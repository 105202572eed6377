/*
 * Data shape for a collection event with chip number, weight, vehicle, tour, position, optional
 * bin and fill level, read by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace zalnetec.awm.WebService.JsonObjects
{
    public class AwmAppCollectionEvent
    {
        /// <summary>
        /// Defaults to -1 when the JSON has no id.
        /// </summary>
        public int Id { get; set; } = -1;

        [JsonProperty("time")]
        public int Time { get; set; }
        public string ChipNb { get; set; }
        public string Info { get; set; }
        public double Weight { get; set; }
        public int VehicleId { get; set; }
        public int TourId { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public int? BinId { get; set; }
        public double FillLevel { get; set; } = 0.0;
    }
}
