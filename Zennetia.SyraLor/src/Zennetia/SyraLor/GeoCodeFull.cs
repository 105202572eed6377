using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// The full result of a reverse geocode: the address, the point on the street link that is
    /// closest to the queried location, the street link itself and the nearest cross street.
    /// </summary>
    [JSONSerializable]
    public class GeoCodeFull
    {
        /// <summary>
        /// The address at the queried location.
        /// </summary>
        [Serialize]
        public Address Address;

        /// <summary>
        /// The point on the street link closest to the queried location.
        /// </summary>
        [Serialize]
        public LatLon Intersection = LatLon.Empty;

        /// <summary>
        /// The location the street link ends at in the direction of travel.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public LatLon Location = LatLon.Empty;

        /// <summary>
        /// The time zone of the street link, if known.
        /// </summary>
        public TimeZone? TimeZone;

        /// <summary>
        /// The street link the location lies on.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public StreetLink StreetLink;

        internal double heading;

        /// <summary>
        /// The cross street, computed on first access.
        /// </summary>
        internal LazyValue<StreetLocationPair> LazyCrossStreet;

        /// <summary>
        /// The nearest cross street, or null if there is none.
        /// </summary>
        public Street CrossStreet
        {
            get
            {
                StreetLocationPair pair = LazyCrossStreet == null ? null : LazyCrossStreet.Value;
                return pair == null ? null : pair.Street;
            }
        }

        /// <summary>
        /// Where the street meets the nearest cross street, or LatLon.Empty if there is none.
        /// </summary>
        public LatLon CrossStreetIntersection
        {
            get
            {
                StreetLocationPair pair = LazyCrossStreet == null ? null : LazyCrossStreet.Value;
                return pair == null ? LatLon.Empty : pair.Point;
            }
        }
    }
}
