/*
 * Coordinate formats. None is 0 and so is the default value.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Gis.Transformations.Coordinates
{
    public enum CoordinateFormat
    {
        WGS84 = 84,
        LV95 = 95,
        EPSG31256 = 31256,
        None = 0
    }
}
