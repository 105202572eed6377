using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace zalnetec.Road_Network.Objects.Geo
{
    /// <summary>
    /// position on the earth in WGS84
    /// </summary>
    public class LatLon : ILatLon
    {
        /// <summary>
        /// latitude of the position in WGS84
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// longitude of the position in WGS84
        /// </summary>
        public double Longitude { get; set; }


    }
}
