using System;
using System.Globalization;
using System.Text;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geometry
{
    /// <summary>
    /// A sequence of points joined by straight segments.
    /// </summary>
    [JSONSerializable]
    public class LineString : Geometry
    {
        [Serialize]
        private LatLon[] points;

        public LineString()
            : this(new LatLon[0])
        {
        }

        public LineString(params LatLon[] points)
        {
            this.points = points ?? new LatLon[0];
        }

        public LatLon[] Points
        {
            get { return points; }
            internal set { points = value ?? new LatLon[0]; }
        }

        public int Length
        {
            get { return points.Length; }
        }

        public LatLon this[int index]
        {
            get { return points[index]; }
        }

        /// <summary>
        /// True when the last point is the first one again (a closed ring).
        /// </summary>
        public bool IsLoop
        {
            get { return points.Length > 2 && points[0].EqualsNoZ(points[points.Length - 1]); }
        }

        public override BoundingBox BoundingBox
        {
            get { return new BoundingBox(points); }
        }

        /// <summary>
        /// The geometry as well-known text, for example LINESTRING(-0.1 51.5,-0.2 51.6).
        /// </summary>
        public override string WKT
        {
            get
            {
                var sb = new StringBuilder("LINESTRING");
                GetBareWKT(sb);
                return sb.ToString();
            }
        }

        internal void GetBareWKT(StringBuilder sb)
        {
            AppendPoints(sb, false);
        }

        internal void GetBareWKTWithZ(StringBuilder sb)
        {
            AppendPoints(sb, true);
        }

        private void AppendPoints(StringBuilder sb, bool withZ)
        {
            sb.Append('(');
            for (int i = 0; i < points.Length; i++)
            {
                if (i > 0)
                    sb.Append(',');
                sb.Append(points[i].Lon.ToString("R", CultureInfo.InvariantCulture));
                sb.Append(' ');
                sb.Append(points[i].Lat.ToString("R", CultureInfo.InvariantCulture));
                if (withZ)
                {
                    sb.Append(' ');
                    sb.Append(points[i].ZLevel.ToString(CultureInfo.InvariantCulture));
                }
            }
            sb.Append(')');
        }

        /// <summary>
        /// The distance in degrees from <paramref name="location"/> to the line, using a flat
        /// approximation; <paramref name="segment"/> is the index of the nearest segment.
        /// </summary>
        public double QuickDistanceTo(LatLon location, out int segment)
        {
            return MathUtil.Distance(points, out segment, location);
        }

        /// <summary>
        /// The distance in degrees from <paramref name="location"/> to the line.
        /// </summary>
        public double DistanceTo(LatLon location)
        {
            int segment;
            return DistanceTo(location, out segment);
        }

        /// <summary>
        /// The distance in degrees from <paramref name="location"/> to the line;
        /// <paramref name="segment"/> is the index of the nearest segment.
        /// </summary>
        public double DistanceTo(LatLon location, out int segment)
        {
            MathUtil.Distance(points, out segment, location);
            if (points.Length == 1)
                return points[0].DistanceTo(location, DistanceUnit.DEGREES);
            return MathUtil.ClosestPoint(location, points[segment], points[segment + 1]).DistanceTo(location, DistanceUnit.DEGREES);
        }

        /// <summary>
        /// Where along the line the point of the line nearest <paramref name="location"/> lies,
        /// as a fraction (0 to 1) of the line's length in metres; <paramref name="exact"/> is true
        /// when <paramref name="location"/> lies on the line (within a metre, as
        /// <see cref="MathUtil.IsInLineSegment"/>). A line without length gives 0.
        /// </summary>
        public double PercentAlong(LatLon location, out bool exact)
        {
            exact = false;
            if (points.Length == 0)
                return 0;
            if (points.Length == 1)
            {
                exact = points[0].DistanceTo(location, DistanceUnit.METERS) < 1;
                return 0;
            }

            double total = 0;
            double bestAlong = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                double segmentLength = points[i].DistanceTo(points[i + 1], DistanceUnit.METERS);
                double fraction;
                double distance = MathUtil.QuickDistanceFromPointToLine(location, points[i], points[i + 1], DistanceUnit.METERS, out fraction);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestAlong = total + segmentLength * MathUtil.Clamp(fraction, 0d, 1d);
                }
                total += segmentLength;
            }

            exact = bestDistance < 1;
            return total > 0 ? bestAlong / total : 0;
        }

        /// <summary>
        /// The line as the native engine's struct, allocated through <paramref name="alloc"/>.
        /// </summary>
        internal unsafe GBMarshalHelper.NativeLineString* ToNative(IntPtr alloc)
        {
            var native = (GBMarshalHelper.NativeLineString*)GBMarshalHelper.Alloc(alloc, sizeof(GBMarshalHelper.NativeLineString));
            native->num_points = points.Length;
            native->points = (LatLon*)GBMarshalHelper.Alloc(alloc, sizeof(LatLon) * Math.Max(1, points.Length));
            for (int i = 0; i < points.Length; i++)
                native->points[i] = points[i];
            return native;
        }
    }
}
