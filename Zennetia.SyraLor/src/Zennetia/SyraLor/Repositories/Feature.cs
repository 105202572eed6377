using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// A map file contains many tables of various type.
    /// </summary>
    [Unobfuscated]
    internal enum Feature
    {
        /// <summary>
        /// No values are set explicitly, so inserting a member shifts every member after it.
        /// </summary>
        Geocoder,
        Streets,
        ADAS,
        Cities,
        Line,
        MileMarker,
        PointAddress,
        POI,
        Polygon,
        Postcode,
        TMC,
        DDGC,
        Constraints,
        RTreeConstraints,
    }
}
