/*
 * Converts between LL and LatLon in both directions, copying latitude and longitude into a new
 * instance.
 */
using Zennetia.SyraLor;

namespace zalnetec.awm.Gis
{
    public static class LLExtensions
    {
        public static LatLon ToLatLon(this LL ll)
        {
            return new LatLon(ll.Lat, ll.Lon);
        }

        public static LL ToLL(this LatLon ll)
        {
            return new LL(ll.Lat, ll.Lon);
        }

    }
}
