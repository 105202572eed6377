/*
 * Coordinate reference systems the configuration can select, either WGS84 or Swiss LV95.
 */
namespace zalnetec.awm.Configuration
{
    public enum CoordinateSystem
    {
        WGS84,
        LV95
    }
}
