using zalnetec.Road_Network.Objects.Geo;
using Newtonsoft.Json;

namespace zalnetec.Road_Network.Objects
{
    /// <summary>
    /// Node on an arc
    /// </summary>
	public class Node : ILatLon
    {
        /// <summary>
        /// latitude of the node in WGS84
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// longitude of the node in WGS84
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// order of the node in the arc starting at 0
        /// </summary>
        public int Ordering { get; set; }

        /// <summary>
        /// id of the arc the node is positions on. Will be skipped if the node is placed inside an arc.
        /// </summary>
        public string ArcId { get; set; }

        /// <summary>
        /// optional id of the node
        /// </summary>
		[JsonIgnore]
        public string Id { get; set; }

        /// <summary>
        /// altitude of the node in meters above sea level (asl)?
        /// </summary>
        public double? Altitude { get; set; }
    }
}
