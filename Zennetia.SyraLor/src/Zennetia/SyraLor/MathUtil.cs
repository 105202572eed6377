using System;
using System.Drawing;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Geometry and unit helpers: distances, headings and positions on the earth's surface (a
    /// sphere), and a few plain arithmetic helpers. Latitudes and longitudes are in degrees,
    /// headings in degrees clockwise from north.
    /// </summary>
    public static partial class MathUtil
    {
        private const double NauticalMilesPerDegree = 60.097177135427984;
        private const double StatuteMilesPerNauticalMile = 1.1507794480235425;
        private const double MetersPerNauticalMile = 1852;

        public static double ToRadians(double deg)
        {
            return 0.017453292519943295 * deg;
        }

        public static double ToDegrees(double rad)
        {
            return 57.29577951308232 * rad;
        }

        /// <summary>
        /// Converts a distance by going through radians of arc; for example 1852 METERS is one
        /// nautical mile, which comes back as 1.852 KILOMETERS.
        /// </summary>
        public static double ConvertUnits(this double input, DistanceUnit inputType, DistanceUnit outputType)
        {
            return DistToUnits(UnitsToRadians(input, inputType), outputType);
        }

        /// <summary>
        /// <see cref="ConvertUnits(double, DistanceUnit, DistanceUnit)"/> rounded to the nearest
        /// whole number.
        /// </summary>
        public static int ConvertUnitsInt(double input, DistanceUnit inputType, DistanceUnit outputType)
        {
            return (int)Math.Round(ConvertUnits(input, inputType, outputType));
        }

        public static double UnitsToRadians(double dist, DistanceUnit unit)
        {
            double nauticalMiles;
            switch (unit)
            {
                case DistanceUnit.FEET: nauticalMiles = dist / StatuteMilesPerNauticalMile / 1760 / 3; break;
                case DistanceUnit.YARDS: nauticalMiles = dist / StatuteMilesPerNauticalMile / 1760; break;
                case DistanceUnit.MILES: nauticalMiles = dist / StatuteMilesPerNauticalMile; break;
                case DistanceUnit.NAUTICAL_MILES: nauticalMiles = dist; break;
                case DistanceUnit.METERS: nauticalMiles = dist / MetersPerNauticalMile; break;
                case DistanceUnit.KILOMETERS: nauticalMiles = dist * 1000 / MetersPerNauticalMile; break;
                case DistanceUnit.RADIANS: return dist;
                case DistanceUnit.DEGREES: nauticalMiles = dist * NauticalMilesPerDegree; break;
                case DistanceUnit.CENTIMETERS: nauticalMiles = dist / MetersPerNauticalMile / 100; break;
                case DistanceUnit.INCHES: nauticalMiles = dist / StatuteMilesPerNauticalMile / 1760 / 3 / 12; break;
                case DistanceUnit.DECAMETERS: nauticalMiles = dist * 10 / MetersPerNauticalMile; break;
                default: throw new ArgumentException("Unknown unit", "unit");
            }
            return ToRadians(nauticalMiles / NauticalMilesPerDegree);
        }

        public static double DistToUnits(double radiansDistance, DistanceUnit units)
        {
            if (units == DistanceUnit.RADIANS)
                return radiansDistance;
            double nauticalMiles = ToDegrees(radiansDistance) * NauticalMilesPerDegree;
            switch (units)
            {
                case DistanceUnit.FEET: return nauticalMiles * StatuteMilesPerNauticalMile * 1760 * 3;
                case DistanceUnit.YARDS: return nauticalMiles * StatuteMilesPerNauticalMile * 1760;
                case DistanceUnit.MILES: return nauticalMiles * StatuteMilesPerNauticalMile;
                case DistanceUnit.NAUTICAL_MILES: return nauticalMiles;
                case DistanceUnit.METERS: return nauticalMiles * MetersPerNauticalMile;
                case DistanceUnit.KILOMETERS: return nauticalMiles * MetersPerNauticalMile / 1000;
                case DistanceUnit.DEGREES: return nauticalMiles / NauticalMilesPerDegree;
                case DistanceUnit.CENTIMETERS: return nauticalMiles * MetersPerNauticalMile * 100;
                case DistanceUnit.INCHES: return nauticalMiles * StatuteMilesPerNauticalMile * 1760 * 3 * 12;
                case DistanceUnit.DECAMETERS: return nauticalMiles * MetersPerNauticalMile / 10;
                default: throw new ArgumentException("Unknown unit", "units");
            }
        }

        /// <summary>
        /// Converts a speed. A SpeedUnit's low 16 bits are the DistanceUnit of its distance and
        /// the high 16 bits its time: 1 = seconds, 4 = hours (see <see cref="SpeedUnit"/>).
        /// </summary>
        public static double ConvertUnits(double speed, SpeedUnit inputType, SpeedUnit outputType)
        {
            double perSecond = ConvertUnits(speed, (DistanceUnit)((int)inputType & 0xffff), DistanceUnit.METERS) / SecondsOf(inputType);
            return ConvertUnits(perSecond * SecondsOf(outputType), DistanceUnit.METERS, (DistanceUnit)((int)outputType & 0xffff));
        }

        private static double SecondsOf(SpeedUnit unit)
        {
            switch ((int)unit >> 16)
            {
                case 1: return 1;
                case 2: return 60;
                case 4: return 3600;
                default: throw new ArgumentException("Unknown speed unit", "unit");
            }
        }

        /// <summary>
        /// The great-circle distance between two points given in radians, in radians.
        /// </summary>
        public static double GreatCircle(double lat1, double lon1, double lat2, double lon2)
        {
            return Math.Acos(Clamp(Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(lon1 - lon2), -1d, 1d));
        }

        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static int Max(params int[] values)
        {
            int max = values[0];
            foreach (var value in values)
                max = Math.Max(max, value);
            return max;
        }

        public static int Min(params int[] values)
        {
            int min = values[0];
            foreach (var value in values)
                min = Math.Min(min, value);
            return min;
        }

        public static double RoundToIncrement(double value, int increment)
        {
            return Math.Round(value / increment) * increment;
        }

        public static double RoundToSignificantFigures(double value, int figures)
        {
            if (value == 0)
                return 0;
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - figures);
            return Math.Round(value / scale) * scale;
        }

        /// <summary>
        /// The initial heading from <paramref name="origin"/> to <paramref name="destination"/>,
        /// in [0, 360); NaN when they are the same point.
        /// </summary>
        public static double GetHeading(LatLon origin, LatLon destination)
        {
            if (origin.EqualsNoZ(destination))
                return double.NaN;
            double lat1 = ToRadians(origin.Lat), lat2 = ToRadians(destination.Lat);
            double dLon = ToRadians(destination.Lon - origin.Lon);
            double heading = ToDegrees(Math.Atan2(Math.Sin(dLon) * Math.Cos(lat2),
                Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon)));
            return NormalizeHeading(heading);
        }

        /// <summary>
        /// The heading in [0, 360).
        /// </summary>
        public static double NormalizeHeading(double heading)
        {
            heading %= 360;
            return heading < 0 ? heading + 360 : heading;
        }

        public static double FixHeading(double heading)
        {
            return NormalizeHeading(heading);
        }

        /// <summary>
        /// The signed turn from heading <paramref name="from"/> to heading <paramref name="to"/>,
        /// in (-180, 180]: positive is clockwise.
        /// </summary>
        public static double HeadingDiff(double from, double to)
        {
            double diff = NormalizeHeading(to - from);
            return diff > 180 ? diff - 360 : diff;
        }

        /// <summary>
        /// The point <paramref name="distance"/> from <paramref name="start"/> along
        /// <paramref name="heading"/> on a great circle; the distance is in metres unless
        /// <paramref name="unit"/> says otherwise.
        /// </summary>
        public static LatLon MoveAhead(LatLon start, double heading, double distance, DistanceUnit unit = DistanceUnit.METERS)
        {
            double d = UnitsToRadians(distance, unit);
            double h = ToRadians(heading);
            double lat1 = ToRadians(start.Lat), lon1 = ToRadians(start.Lon);
            double lat2 = Math.Asin(Clamp(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(h), -1d, 1d));
            double lon2 = lon1 + Math.Atan2(Math.Sin(h) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            double lon = ToDegrees(lon2);
            lon = (lon + 540) % 360 - 180;
            return new LatLon(ToDegrees(lat2), lon);
        }

        /// <summary>
        /// The point a fraction <paramref name="t"/> of the way from <paramref name="a"/> to
        /// <paramref name="b"/> (straight in latitude and longitude); 0 gives a, 1 gives b.
        /// </summary>
        public static LatLon Interpolate(LatLon a, LatLon b, double t)
        {
            return new LatLon(a.Lat + (b.Lat - a.Lat) * t, a.Lon + (b.Lon - a.Lon) * t);
        }

        // Flat projection around a reference latitude: x east, y north, in metres.
        private static void Project(LatLon p, double cosLat, out double x, out double y)
        {
            x = ConvertUnits(p.Lon, DistanceUnit.DEGREES, DistanceUnit.METERS) * cosLat;
            y = ConvertUnits(p.Lat, DistanceUnit.DEGREES, DistanceUnit.METERS);
        }

        /// <summary>
        /// The fraction along a→b of the point of the line closest to p (not clamped), in a flat
        /// projection; false when a and b are the same point.
        /// </summary>
        public static bool FindClosestPointToLineSegment(LatLon p, LatLon a, LatLon b, out double fraction)
        {
            double cosLat = Math.Cos(ToRadians(p.Lat));
            double px, py, ax, ay, bx, by;
            Project(p, cosLat, out px, out py);
            Project(a, cosLat, out ax, out ay);
            Project(b, cosLat, out bx, out by);
            double dx = bx - ax, dy = by - ay;
            double len2 = dx * dx + dy * dy;
            if (len2 == 0)
            {
                fraction = 0;
                return false;
            }
            fraction = ((px - ax) * dx + (py - ay) * dy) / len2;
            return true;
        }

        /// <summary>
        /// True when <paramref name="p"/> lies on the segment a→b (within a metre).
        /// </summary>
        public static bool IsInLineSegment(LatLon p, LatLon a, LatLon b)
        {
            double fraction;
            if (!FindClosestPointToLineSegment(p, a, b, out fraction))
                return p.EqualsNoZ(a);
            return fraction >= 0 && fraction <= 1 && Interpolate(a, b, fraction).DistanceTo(p, DistanceUnit.METERS) < 1;
        }

        /// <summary>
        /// The point of segment a→b closest to <paramref name="p"/>.
        /// </summary>
        public static LatLon ClosestPoint(LatLon p, LatLon a, LatLon b)
        {
            double fraction;
            if (!FindClosestPointToLineSegment(p, a, b, out fraction))
                return a;
            return Interpolate(a, b, Clamp(fraction, 0, 1));
        }

        public static LatLon QuickClosestPointOnLine(LatLon p, LatLon a, LatLon b)
        {
            return ClosestPoint(p, a, b);
        }

        /// <summary>
        /// The distance from <paramref name="p"/> to segment a→b in <paramref name="units"/>;
        /// <paramref name="fraction"/> is where along a→b the nearest point of the line lies (below 0
        /// before a, above 1 past b).
        /// </summary>
        public static double QuickDistanceFromPointToLine(this LatLon p, LatLon a, LatLon b, DistanceUnit units, out double fraction)
        {
            if (!FindClosestPointToLineSegment(p, a, b, out fraction))
                return p.DistanceTo(a, units);
            return Interpolate(a, b, Clamp(fraction, 0, 1)).DistanceTo(p, units);
        }

        public static double QuickDistanceFromPointToLine(this LatLon p, LatLon a, LatLon b, DistanceUnit units)
        {
            double fraction;
            return QuickDistanceFromPointToLine(p, a, b, units, out fraction);
        }

        public static double DistanceFromPointToLine(LatLon p, LatLon a, LatLon b, DistanceUnit units)
        {
            return QuickDistanceFromPointToLine(p, a, b, units);
        }

        /// <summary>
        /// The distance in degrees from <paramref name="p"/> to segment a→b.
        /// </summary>
        public static double DistanceFrom(LatLon p, LatLon a, LatLon b)
        {
            return QuickDistanceFromPointToLine(p, a, b, DistanceUnit.DEGREES);
        }

        /// <summary>
        /// The distance in degrees between two points.
        /// </summary>
        public static double Distance(LatLon a, LatLon b)
        {
            return a.DistanceTo(b, DistanceUnit.DEGREES);
        }

        /// <summary>
        /// The distance in degrees from <paramref name="p"/> to the polyline; <paramref name="index"/>
        /// is the index of the first point of the nearest segment (0 for a single point).
        /// </summary>
        public static double Distance(LatLon[] points, out int index, LatLon p)
        {
            index = 0;
            if (points.Length == 1)
                return Distance(points[0], p);
            double best = double.MaxValue;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                double d = DistanceFrom(p, points[i], points[i + 1]);
                if (d < best)
                {
                    best = d;
                    index = i;
                }
            }
            return best;
        }

        /// <summary>
        /// The squared distance in square metres between two points.
        /// </summary>
        public static double DistanceSquared(LatLon a, LatLon b)
        {
            double d = a.DistanceTo(b, DistanceUnit.METERS);
            return d * d;
        }

        public static double DistSqr(LatLon a, LatLon b)
        {
            return DistanceSquared(a, b);
        }

        /// <summary>
        /// The squared distance in square metres from <paramref name="p"/> to segment a→b.
        /// </summary>
        public static double DistToLineSqr(LatLon p, LatLon a, LatLon b)
        {
            double d = QuickDistanceFromPointToLine(p, a, b, DistanceUnit.METERS);
            return d * d;
        }

        /// <summary>
        /// The distance in metres between two points, using a flat approximation that is good
        /// over short distances.
        /// </summary>
        public static double QuickApproxDistanceBetween(LatLon a, LatLon b)
        {
            return a.QuickDistanceTo(b, DistanceUnit.METERS);
        }

        /// <summary>
        /// A score in (0, 1] that falls from 1 as <paramref name="location"/> gets further from
        /// <paramref name="hint"/>: halved at 10 km; 1 when there is no hint.
        /// </summary>
        public static double GetDistanceDissipationScore(LatLon location, LatLon hint)
        {
            if (hint == LatLon.Empty || location == LatLon.Empty)
                return 1.0;
            double km = location.DistanceTo(hint, DistanceUnit.KILOMETERS);
            return 1.0 / (1.0 + km / 10.0);
        }

        /// <summary>
        /// True when segment a→b touches the box.
        /// </summary>
        public static bool ClipLine(BoundingBox box, LatLon a, LatLon b)
        {
            if (box.Contains(a) || box.Contains(b))
                return true;
            var bl = box.BottomLeft;
            var tr = box.TopRight;
            var tl = new LatLon(tr.Lat, bl.Lon);
            var br = new LatLon(bl.Lat, tr.Lon);
            return SegmentIntersects(a, b, bl, tl) || SegmentIntersects(a, b, tl, tr)
                || SegmentIntersects(a, b, tr, br) || SegmentIntersects(a, b, br, bl);
        }

        /// <summary>
        /// True when a segment of polyline <paramref name="first"/> crosses a segment of polyline
        /// <paramref name="second"/>.
        /// </summary>
        public static bool SegmentsIntersect(LatLon[] first, LatLon[] second)
        {
            for (int i = 0; i + 1 < first.Length; i++)
                for (int j = 0; j + 1 < second.Length; j++)
                    if (SegmentIntersects(first[i], first[i + 1], second[j], second[j + 1]))
                        return true;
            return false;
        }

        private static bool SegmentIntersects(LatLon p1, LatLon p2, LatLon q1, LatLon q2)
        {
            double d1 = Cross(q1, q2, p1), d2 = Cross(q1, q2, p2), d3 = Cross(p1, p2, q1), d4 = Cross(p1, p2, q2);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;
            return (d1 == 0 && OnSegment(q1, q2, p1)) || (d2 == 0 && OnSegment(q1, q2, p2))
                || (d3 == 0 && OnSegment(p1, p2, q1)) || (d4 == 0 && OnSegment(p1, p2, q2));
        }

        private static double Cross(LatLon a, LatLon b, LatLon c)
        {
            return (b.Lon - a.Lon) * (c.Lat - a.Lat) - (b.Lat - a.Lat) * (c.Lon - a.Lon);
        }

        private static bool OnSegment(LatLon a, LatLon b, LatLon c)
        {
            return Math.Min(a.Lon, b.Lon) <= c.Lon && c.Lon <= Math.Max(a.Lon, b.Lon)
                && Math.Min(a.Lat, b.Lat) <= c.Lat && c.Lat <= Math.Max(a.Lat, b.Lat);
        }

        /// <summary>
        /// The distance in pixels between two screen points.
        /// </summary>
        public static double GetDistance(Point a, Point b)
        {
            return PointDistance(a, b);
        }

        public static double PointDistance(Point a, Point b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// The screen bearing from <paramref name="a"/> to <paramref name="b"/> in degrees
        /// clockwise from up (screen y grows downwards).
        /// </summary>
        public static double GetLineBearing(Point a, Point b)
        {
            return NormalizeHeading(ToDegrees(Math.Atan2(b.X - a.X, a.Y - b.Y)));
        }

        /// <summary>
        /// Where line a1→a2 meets line b1→b2: <paramref name="ratioA"/> is the fraction along
        /// a1→a2 and <paramref name="ratioB"/> the fraction along b1→b2 (NaN for parallel lines).
        /// </summary>
        public static void GetLineRatios(LatLon a1, LatLon a2, LatLon b1, LatLon b2, out double ratioA, out double ratioB)
        {
            double rx = a2.Lon - a1.Lon, ry = a2.Lat - a1.Lat;
            double sx = b2.Lon - b1.Lon, sy = b2.Lat - b1.Lat;
            double denominator = rx * sy - ry * sx;
            if (denominator == 0)
            {
                ratioA = ratioB = double.NaN;
                return;
            }
            double qx = b1.Lon - a1.Lon, qy = b1.Lat - a1.Lat;
            ratioA = (qx * sy - qy * sx) / denominator;
            ratioB = (qx * ry - qy * rx) / denominator;
        }
        private const double EarthRadiusMeters = 6378137.0;

        /// <summary>
        /// Spherical ("web") Mercator metres (EPSG:3857).
        /// </summary>
        public static void LatLonToEPSG3857(LatLon point, out double x, out double y)
        {
            x = EarthRadiusMeters * ToRadians(point.Lon);
            y = EarthRadiusMeters * Math.Log(Math.Tan(Math.PI / 4 + ToRadians(point.Lat) / 2));
        }

        /// <summary>
        /// Ellipsoidal (WGS 84) world Mercator metres (EPSG:3395).
        /// </summary>
        public static void LatLonToEPSG3395(LatLon point, out double x, out double y)
        {
            const double e = 0.0818191908426215;
            double phi = ToRadians(point.Lat);
            double esin = e * Math.Sin(phi);
            x = EarthRadiusMeters * ToRadians(point.Lon);
            y = EarthRadiusMeters * Math.Log(Math.Tan(Math.PI / 4 + phi / 2) * Math.Pow((1 - esin) / (1 + esin), e / 2));
        }
    }
}
