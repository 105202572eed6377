/*
 * Carries the coordinates whose altitudes are wanted, plus an optional preferred altitude service;
 * the list starts empty.
 */
using System.Collections.Generic;
using zalnetec.Road_Network.Objects.Geo;

namespace zalnetec.Road_Network.Objects.Altitude
{
    public class AltitudeRequestDto
    {
        public List<LatLon> Coordinates { get; set; } = new List<LatLon>();
        public AltitudeServiceType? PreferredAltitudeServiceType { get; set; }
    }
}
