using zalnetec.Road_Network.Objects.Geo;

namespace zalnetec.Road_Network.Objects
{
    /// <summary>
    /// Intersection in the road network
    /// </summary>
    public class Intersection : ILatLon
    {
        /// <summary>
        /// id of the intersection (provided by creating method)
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// latitude of the intersection in WGS84
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// longitude of the intersection in WGS84
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// altitude of the intersection in meters above sea level (asl)
        /// </summary>
        public double? Altitude { get; set; }
    }
}
