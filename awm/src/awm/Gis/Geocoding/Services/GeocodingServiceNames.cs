/*
 * Names the selectable geocoding services. Values run from 0 to 5, so a zero-initialized field
 * means LocationIQ.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Gis.Geocoding.Services
{
    /// <summary>
    /// Namen der verschiedenen Dienste.
    /// </summary>
    public enum GeocodingServiceNames
    {
        LocationIQ = 0,
        OpenRouteService = 1,
        Google = 2,
        Bing = 3,
        MapQuest = 4,
        Here = 5,
    }
}
