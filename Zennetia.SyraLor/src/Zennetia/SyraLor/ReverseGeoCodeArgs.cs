using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// The arguments of a reverse geocode.
    /// </summary>
    [JSONSerializable]
    public class ReverseGeoCodeArgs
    {
        /// <summary>
        /// A heading of this value or more means that no heading is known.
        /// </summary>
        public const double NoHeading = 1000;

        /// <summary>
        /// The location to reverse geocode.
        /// </summary>
        [Serialize]
        public LatLon Location;

        /// <summary>
        /// The heading of travel in degrees, or NoHeading.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public double Heading = NoHeading;

        /// <summary>
        /// The speed of travel in miles per hour, 0 if not known.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public double Speed;

        /// <summary>
        /// The street names of the previous result, preferred when several links are close.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public string[] LastNames;

        /// <summary>
        /// How far from the location, in degrees, a street link is searched for.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public double MaxDistance = 0.01;

        /// <summary>
        /// How far from the intersection, in degrees, a cross street is searched for.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public double CrossStreetDist = 0.001;

        /// <summary>
        /// Whether the search may go outside the local region.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public bool Global = true;

        /// <summary>
        /// Whether the width of the road is taken into account.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public bool UseRoadWidth;

        /// <summary>
        /// Which links may be returned.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public ReverseGeoCodeMode Mode = ReverseGeoCodeMode.AllLinks;

        /// <summary>
        /// For deserialization.
        /// </summary>
        public ReverseGeoCodeArgs()
        {
            Location = LatLon.Empty;
        }

        public ReverseGeoCodeArgs(LatLon location)
        {
            Location = location;
        }
    }
}
