/*
 * Extension methods on ILatLon that check coordinate ranges, compare two positions, estimate
 * distances with a flat-earth approximation and shift a position in place along a bearing.
 * IsPositionEqual chooses between an exact degree comparison and a meter distance from
 * QuickDistanceTo. MoveAhead changes the object passed in.
 */
using System;

namespace zalnetec.Road_Network.Objects.Geo
{
    public static class LatLonExtensionMethods
    {
        /// <summary>
        /// Also rejects any position whose latitude or longitude is exactly 0, so a point on the
        /// equator or the prime meridian counts as invalid.
        /// </summary>
        public static bool IsReallyValid(this ILatLon position) { return (position.IsValid() && (!position.Latitude.Equals(0)) && (!position.Longitude.Equals(0))); }

        public static bool IsValid(this ILatLon position)
        {
            return (position.Latitude >= -90 && position.Latitude <= 90 &&
                    position.Longitude >= -180 && position.Longitude <= 180);
        }

        //toleranvce is in meters
        public static bool IsPositionEqual(this ILatLon position, ILatLon other, double tolerance = 0)
        {
            // A zero tolerance means an exact degree match; any other tolerance is compared in
            // meters.
            return (tolerance == 0) ? position.IsPositionEqualQuick(other, tolerance) : position.QuickDistanceTo(other, DistanceUnit.METERS) <= tolerance;
        }


        public static bool IsPositionEqualQuick(this ILatLon position, ILatLon other, double tolerance = 0)
        {
            // Here the tolerance is in degrees, not meters.
            return (Math.Abs(position.Latitude - other.Latitude) <= tolerance && Math.Abs(position.Longitude - other.Longitude) <= tolerance);
        }

        public static void MoveAhead(this ILatLon position,
                                            double bearing,
                                                double distance,
                                                    DistanceUnit units)
        {
            // An invalid position or zero distance leaves the coordinates unchanged.
            if ((!position.IsReallyValid()) || distance == 0) return;

            bearing = bearing * Math.PI / 180.0;
            var d2R = MathUtil.ConvertUnits(distance, units, DistanceUnit.RADIANS) * 180 / Math.PI;
            // The east-west step is scaled by 1/cos(latitude): at 60° latitude the cosine is 0.5,
            // so longitude moves twice as many degrees as latitude would.
            var adjlon = d2R / Math.Cos(position.Latitude * Math.PI / 180.0);

            position.Latitude += d2R * Math.Cos(bearing);
            position.Longitude += adjlon * Math.Sin(bearing);

        }


        //=====================================================================================================

        //Quick answers if don't need accuracy, less than 3meters in error
        //relies on flat earth

        public static double QuickDistanceTo(this ILatLon current,
                                                    ILatLon other,
                                                        DistanceUnit units)
        {
            var dlat = Math.Abs(other.Latitude - current.Latitude);
            var dlon = Math.Abs(other.Longitude - current.Longitude);

            // Wraps across the antimeridian: 179 and -179 give 358, which becomes 2.
            if (dlon > 180) dlon = 360 - dlon; //180=360-180

            // Scales the east-west gap by the latitude closer to a pole.
            var MaxLat = (Math.Abs(other.Latitude) > Math.Abs(current.Latitude)) ? other.Latitude : current.Latitude;
            var adjustedDlon = dlon * Math.Cos(MaxLat * Math.PI / 180);//adjusted EW for latitude

            return MathUtil.ConvertUnits(Math.Sqrt((adjustedDlon * adjustedDlon) + (dlat * dlat)), DistanceUnit.DEGREES, units);
        }
    }
}
