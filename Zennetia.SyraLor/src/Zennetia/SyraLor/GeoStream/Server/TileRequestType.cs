/*
 * Numbers request kinds explicitly from 0 to 9, so reordering the members keeps their values;
 * NoReq is the default.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public enum TileRequestType
    {
        NoReq = 0,
        GBMap = 1,
        External = 2,
        Traffic = 3,
        GSRenderer = 4,
        ImageUnderlay = 5,
        VectorGBMap = 6,
        SpeedLimits = 7,
        VectorTraffic = 8,
        StreetLabelOverlay = 9
    }
}
