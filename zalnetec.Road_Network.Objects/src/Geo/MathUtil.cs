/*
 * Converts distances between units, measures great-circle distances, computes compass headings
 * between coordinates and offsets a path sideways. Every conversion goes through radians of arc:
 * ConvertUnits chains UnitsToRadians and DistToUnits. GetHeading builds on ConvertUnits and
 * GetNormalizedHeading. ShiftNodes calls GetHeading at each interior point and then moves that
 * point in place with MoveAhead. All members are static and share no state.
 */
using System;
using System.Collections.Generic;

namespace zalnetec.Road_Network.Objects.Geo
{
    public static class MathUtil
    {
        public static double ConvertUnits(double input, DistanceUnit inputType, DistanceUnit outputType)
        {
            return DistToUnits(UnitsToRadians(input, inputType), outputType);
        }

        public static double UnitsToRadians(double dist, DistanceUnit unit)
        {
            // distInMiles holds values on the NAUTICAL_MILES scale, because that case passes dist
            // unchanged and METERS divides by 1852. For example, 1852 meters becomes 1, which ends
            // as about 0.000290 radians.
            double distInMiles = 0;

            switch (unit)
            {
                case DistanceUnit.FEET:
                    distInMiles = dist / 1.1507794480235425 / 1760 / 3;
                    break;
                case DistanceUnit.YARDS:
                    distInMiles = dist / 1.1507794480235425 / 1760;
                    break;
                case DistanceUnit.MILES:
                    distInMiles = dist / 1.1507794480235425;
                    break;
                case DistanceUnit.NAUTICAL_MILES:
                    distInMiles = dist;
                    break;
                case DistanceUnit.METERS:
                    distInMiles = dist / 1852;
                    break;
                case DistanceUnit.KILOMETERS:
                    distInMiles = dist * 1000 / 1852;
                    break;
                case DistanceUnit.RADIANS:
                    return dist;
                case DistanceUnit.DEGREES:
                    // This factor cancels the division at the end, so DEGREES input reaches
                    // ToRadians unchanged.
                    distInMiles = dist * 60.097177135427984;
                    break;
                case DistanceUnit.CENTIMETERS:
                    distInMiles = dist / 1852 / 100;
                    break;
                case DistanceUnit.INCHES:
                    distInMiles = dist / 1.1507794480235425 / 1760 / 3 / 12;
                    break;
                case DistanceUnit.DECAMETERS:
                    distInMiles = dist * 10 / 1852;
                    break;
                default:
                    // Any value outside these cases throws, including DistanceUnit values combined
                    // with |.
                    throw new SystemException("Unknown unit");
            }

            return ToRadians(distInMiles / 60.097177135427984);
        }

        /// <summary>
        /// Reverses UnitsToRadians: radians go to degrees, then to the NAUTICAL_MILES scale, and
        /// each case multiplies back out with the same constants.
        /// </summary>
        public static double DistToUnits(double radiansDistance, DistanceUnit units)
        {
            if (units == DistanceUnit.RADIANS)
            {
                return radiansDistance;
            }

            double distInMiles = ToDegrees(radiansDistance) * 60.097177135427984;

            switch (units)
            {
                case DistanceUnit.FEET:
                    return distInMiles * 1.1507794480235425 * 1760 * 3;
                case DistanceUnit.YARDS:
                    return distInMiles * 1.1507794480235425 * 1760;
                case DistanceUnit.MILES:
                    return distInMiles * 1.1507794480235425;
                case DistanceUnit.NAUTICAL_MILES:
                    return distInMiles;
                case DistanceUnit.METERS:
                    return distInMiles * 1852;
                case DistanceUnit.KILOMETERS:
                    return distInMiles * 1852 / 1000;
                case DistanceUnit.DEGREES:
                    return distInMiles / 60.097177135427984;
                case DistanceUnit.CENTIMETERS:
                    return distInMiles * 1852 * 100;
                case DistanceUnit.INCHES:
                    return distInMiles * 1.1507794480235425 * 1760 * 3 * 12;
                case DistanceUnit.DECAMETERS:
                    return distInMiles * 1852 / 10;
                default:
                    throw new SystemException("Unknown unit");
            }
        }

        public static double ToRadians(double deg)
        {
            return 0.017453292519943295 * deg;
        }

        public static double ToDegrees(double rad)
        {
            return 57.29577951308232 * rad;
        }

        /// <summary>
        /// Calculate the great-circle distance between the given points.
        /// </summary>
        /// <param name="lat1">latitude 1 (in radians)</param>
        /// <param name="lon1">longitude 1 (in radians)</param>
        /// <param name="lat2">latitude 2 (in radians)</param>
        /// <param name="lon2">longitude 2 (in radians)</param>
        /// <returns>great-circle distance between the given points, in radians</returns>
        public static double GreatCircle(double lat1, double lon1, double lat2, double lon2)
        {
            // Spherical law of cosines. The result is the central angle, which DistToUnits turns
            // into a length.
            return AcosSafe(Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(lon1 - lon2));
        }

        public static double AcosSafe(double x)
        {
            // Rounding can push the cosine just outside [-1, 1], where Math.Acos returns NaN.
            // Clamping gives 0 or π instead.
            return Math.Acos(Math.Max(-1d, Math.Min(x, 1d)));
        }

        /// <summary>
        /// Shift the nodes by specified distance.
        /// </summary>
        /// <param name="points">The list of same-distance apart points (down path say)</param>
        /// <param name="shiftDistance">Distance to move the points</param>
        public static void ShiftNodes<T>(List<T> points, double shiftDistance) where T : ILatLon
        {
            // With fewer than three points the loop does not run. The first and last points are
            // never moved.
            if (points.Count <= 1)
            {
                return;
            }

            // previousHeading points along the path into the current point, and heading points
            // from the next point back to it.
            var previousHeading = GetHeading(points[0], points[1]);
            for (int i = 1; i < points.Count - 1; i++)
            {
                var heading = GetHeading(points[i + 1], points[i]);
                // A zero-length segment has no heading, so it takes the direction of its neighbour.
                if (double.IsNaN(heading))
                    heading = GetNormalizedHeading(previousHeading + 180);
                if (double.IsNaN(previousHeading))
                    previousHeading = GetNormalizedHeading(heading + 180);
                // When both headings are NaN the point stays put, and previousHeading stays NaN
                // for the next point.
                if (double.IsNaN(heading))
                    continue;
                // The average bisects the corner; when previousHeading is larger, the average
                // falls on the other side, so 180 is added. For a path going north the values are
                // 0 and 180, giving 90 (east). For a path going south they are 180 and 0, giving
                // 90 and then 270 (west). So a positive shiftDistance moves points to the right of
                // travel.
                var shiftHeading = (heading + previousHeading) / 2;
                if (previousHeading > heading)
                {
                    shiftHeading += 180;
                    if (shiftHeading > 360)
                        shiftHeading -= 360;
                }


                // Moves the point in place. Headings that GetHeading returned as NaN for duplicate
                // points have been replaced above.
                points[i].MoveAhead(shiftHeading, shiftDistance, DistanceUnit.METERS);

                // Reversing heading gives the direction arriving at the next point.
                previousHeading = heading + 180;
                if (previousHeading > 360)
                    previousHeading -= 360;
            }
        }

        public static double GetHeading(ILatLon origin, ILatLon destination)
        {
            // Coinciding points have no direction, so the result is NaN, which ShiftNodes
            // replaces.
            if (destination.IsPositionEqual(origin))
                return double.NaN;

            // Calculate latitude and longitude delta
            double latDelta = destination.Latitude - origin.Latitude;
            // The longitude difference is scaled by the cosine of the origin latitude. Atan2(east,
            // north) then measures clockwise from north: due east at the equator gives 90 degrees,
            // and due west gives -90, normalized to 270.
            double heading = ConvertUnits(Math.Atan2((destination.Longitude - origin.Longitude) * Math.Cos(ConvertUnits(origin.Latitude, DistanceUnit.DEGREES, DistanceUnit.RADIANS)),
                latDelta), DistanceUnit.RADIANS, DistanceUnit.DEGREES);
            return GetNormalizedHeading(heading);
        }

        /// <summary>
        /// Normalizes the heading in degrees to inside of the range [0, 360).
        /// </summary>
        /// <param name="heading">The heading in degrees</param>
        /// <returns>Normalized heading to inside of the range [0, 360)</returns>
        private static double GetNormalizedHeading(double heading)
        {
            // IEEERemainder returns values in [-180, 180], so 270 gives -90, which becomes 270
            // below, and 450 gives 90.
            heading = Math.IEEERemainder(heading, 360);

            if (heading < 0)
            {
                heading += 360;
            }

            return heading;
        }
    }
}
