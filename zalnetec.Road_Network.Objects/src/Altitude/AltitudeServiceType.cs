/*
 * Lists the altitude services a request can name as preferred.
 */
using Newtonsoft.Json.Linq;

namespace zalnetec.Road_Network.Objects.Altitude
{
    public enum AltitudeServiceType
    {
        Basemap,
        OpenTopoData,
        GoogleElevation,
        ElevationApi,
    }
}
