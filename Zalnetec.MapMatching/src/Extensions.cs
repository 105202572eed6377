/*
 * StreetLinkLength sums the QuickDistanceTo lengths in feet between consecutive points of a street
 * link; a single point gives zero.
 */
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching
{
    public static class Extensions
    {
        public static double StreetLinkLength(this StreetLink link)
        {
            double length = 0;

            LatLon pp = link.Points[0];
            for (int j = 1; j < link.Points.Length; j++)
            {
                LatLon p = link.Points[j];
                length += pp.QuickDistanceTo(p, DistanceUnit.Feet);
                pp = p;
            }
            return length;
        }
    }
}
