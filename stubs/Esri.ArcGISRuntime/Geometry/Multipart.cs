// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Geometry): segments, parts, polylines and polygons.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Esri.ArcGISRuntime.Geometry
{
    public abstract class Segment
    {
        protected Segment(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        public abstract MapPoint StartPoint { get; }

        public abstract MapPoint EndPoint { get; }

        public abstract bool IsCurve { get; }

        /// <summary>Points along the segment from start to end, both included.</summary>
        internal abstract IEnumerable<MapPoint> Densify();
    }

    public sealed class LineSegment : Segment
    {
        public LineSegment(MapPoint startPoint, MapPoint endPoint) : this(startPoint, endPoint, startPoint.SpatialReference ?? endPoint.SpatialReference) { }

        public LineSegment(MapPoint startPoint, MapPoint endPoint, SpatialReference spatialReference) : base(spatialReference)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public override MapPoint StartPoint { get; }

        public override MapPoint EndPoint { get; }

        public override bool IsCurve => false;

        internal override IEnumerable<MapPoint> Densify() => new[] { StartPoint, EndPoint };
    }

    /// <summary>
    /// An arc of an ellipse around CenterPoint. Angles are in radians, counter-clockwise from the x axis;
    /// the ellipse's major axis is turned by Rotation.
    /// </summary>
    public sealed class EllipticArcSegment : Segment
    {
        private const int PointsPerFullTurn = 72;

        public EllipticArcSegment(MapPoint centerPoint, double rotation, double semiMajorAxis, double minorMajorRatio, double startAngle, double centralAngle, SpatialReference spatialReference)
            : base(spatialReference ?? centerPoint.SpatialReference)
        {
            CenterPoint = centerPoint;
            Rotation = rotation;
            SemiMajorAxis = semiMajorAxis;
            MinorMajorRatio = minorMajorRatio;
            StartAngle = startAngle;
            CentralAngle = centralAngle;
        }

        public MapPoint CenterPoint { get; }
        public double Rotation { get; }
        public double SemiMajorAxis { get; }
        public double SemiMinorAxis => SemiMajorAxis * MinorMajorRatio;
        public double MinorMajorRatio { get; }
        public double StartAngle { get; }
        public double CentralAngle { get; }

        public override MapPoint StartPoint => PointAt(StartAngle);

        public override MapPoint EndPoint => PointAt(StartAngle + CentralAngle);

        public override bool IsCurve => true;

        private MapPoint PointAt(double angle)
        {
            var x = SemiMajorAxis * Math.Cos(angle);
            var y = SemiMinorAxis * Math.Sin(angle);
            var cos = Math.Cos(Rotation);
            var sin = Math.Sin(Rotation);
            return new MapPoint(CenterPoint.X + x * cos - y * sin, CenterPoint.Y + x * sin + y * cos, CenterPoint.Z, SpatialReference);
        }

        internal override IEnumerable<MapPoint> Densify()
        {
            var steps = Math.Max(2, (int)Math.Ceiling(Math.Abs(CentralAngle) / (2 * Math.PI) * PointsPerFullTurn));
            for (int i = 0; i <= steps; i++)
                yield return PointAt(StartAngle + CentralAngle * i / steps);
        }
    }

    /// <summary>One path or ring of a multipart geometry. Rings do not repeat their first point.</summary>
    public sealed class ReadOnlyPart : IReadOnlyList<Segment>
    {
        private readonly List<Segment> _segments;
        private readonly List<MapPoint> _points;

        internal ReadOnlyPart(IEnumerable<MapPoint> points, bool isRing, SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
            _points = points.ToList();
            if (isRing && _points.Count > 1 && SamePlace(_points[0], _points[_points.Count - 1]))
                _points.RemoveAt(_points.Count - 1);
            _segments = new List<Segment>();
            for (int i = 0; i + 1 < _points.Count; i++)
                _segments.Add(new LineSegment(_points[i], _points[i + 1], spatialReference));
            if (isRing && _points.Count > 2)
                _segments.Add(new LineSegment(_points[_points.Count - 1], _points[0], spatialReference));
        }

        internal ReadOnlyPart(IEnumerable<Segment> segments, bool isRing, SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
            _segments = segments.ToList();
            _points = _segments.Select(s => s.StartPoint).ToList();
            if (_segments.Count > 0)
            {
                var end = _segments[_segments.Count - 1].EndPoint;
                if (!(isRing && SamePlace(end, _points[0])))
                    _points.Add(end);
            }
        }

        private static bool SamePlace(MapPoint a, MapPoint b) => a.X == b.X && a.Y == b.Y;

        public SpatialReference SpatialReference { get; }

        public IReadOnlyList<MapPoint> Points => _points;

        public int PointCount => _points.Count;

        public MapPoint StartPoint => _points.FirstOrDefault();

        public MapPoint EndPoint => _points.LastOrDefault();

        public bool HasCurves => _segments.Any(s => s.IsCurve);

        public Segment this[int index] => _segments[index];

        public int Count => _segments.Count;

        public IEnumerator<Segment> GetEnumerator() => _segments.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The vertices with curves densified; a ring is not closed here either.</summary>
        internal List<MapPoint> DensifiedPoints(bool isRing)
        {
            if (!HasCurves)
                return _points;
            var result = new List<MapPoint>();
            foreach (var segment in _segments)
                foreach (var p in segment.Densify())
                    if (result.Count == 0 || !SamePlace(result[result.Count - 1], p))
                        result.Add(p);
            if (isRing && result.Count > 1 && SamePlace(result[0], result[result.Count - 1]))
                result.RemoveAt(result.Count - 1);
            return result;
        }
    }

    public sealed class ReadOnlyPartCollection : IReadOnlyList<ReadOnlyPart>
    {
        private readonly List<ReadOnlyPart> _parts;

        internal ReadOnlyPartCollection(List<ReadOnlyPart> parts, SpatialReference spatialReference)
        {
            _parts = parts;
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        public ReadOnlyPart this[int index] => _parts[index];

        public int Count => _parts.Count;

        public IEnumerator<ReadOnlyPart> GetEnumerator() => _parts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Multipart : Geometry
    {
        private protected Multipart(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference, bool isRing)
            : base(spatialReference ?? parts.SelectMany(p => p).FirstOrDefault()?.SpatialReference)
        {
            var sr = SpatialReference;
            Parts = new ReadOnlyPartCollection(parts.Select(p => new ReadOnlyPart(p, isRing, sr)).ToList(), sr);
        }

        private protected Multipart(IEnumerable<IEnumerable<Segment>> parts, SpatialReference spatialReference, bool isRing)
            : base(spatialReference ?? parts.SelectMany(p => p).FirstOrDefault()?.SpatialReference)
        {
            var sr = SpatialReference;
            Parts = new ReadOnlyPartCollection(parts.Select(p => new ReadOnlyPart(p, isRing, sr)).ToList(), sr);
        }

        public ReadOnlyPartCollection Parts { get; }

        internal abstract bool IsRing { get; }

        public override bool IsEmpty => Parts.All(p => p.PointCount == 0);

        /// <summary>Each part's vertices, curves densified.</summary>
        internal IEnumerable<List<MapPoint>> DensifiedParts() => Parts.Select(p => p.DensifiedPoints(IsRing));

        internal override IEnumerable<MapPoint> Vertices() => DensifiedParts().SelectMany(p => p);
    }

    public class Polyline : Multipart
    {
        public Polyline(IEnumerable<MapPoint> points) : this(points, null) { }
        public Polyline(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(new[] { points }, spatialReference, false) { }
        public Polyline(IEnumerable<IEnumerable<MapPoint>> parts) : this(parts, null) { }
        public Polyline(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(parts, spatialReference, false) { }
        public Polyline(IEnumerable<Segment> segments) : this(segments, null) { }
        public Polyline(IEnumerable<Segment> segments, SpatialReference spatialReference) : base(new[] { segments }, spatialReference, false) { }
        public Polyline(IEnumerable<IEnumerable<Segment>> parts) : this(parts, null) { }
        public Polyline(IEnumerable<IEnumerable<Segment>> parts, SpatialReference spatialReference) : base(parts, spatialReference, false) { }

        internal override bool IsRing => false;

        internal override Geometry MapVertices(Func<MapPoint, MapPoint> map, SpatialReference spatialReference) =>
            new Polyline(DensifiedParts().Select(p => p.Select(map).ToList()).ToList(), spatialReference);
    }

    public class Polygon : Multipart
    {
        public Polygon(IEnumerable<MapPoint> points) : this(points, null) { }
        public Polygon(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(new[] { points }, spatialReference, true) { }
        public Polygon(IEnumerable<IEnumerable<MapPoint>> parts) : this(parts, null) { }
        public Polygon(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(parts, spatialReference, true) { }
        public Polygon(IEnumerable<Segment> segments) : this(segments, null) { }
        public Polygon(IEnumerable<Segment> segments, SpatialReference spatialReference) : base(new[] { segments }, spatialReference, true) { }
        public Polygon(IEnumerable<IEnumerable<Segment>> parts) : this(parts, null) { }
        public Polygon(IEnumerable<IEnumerable<Segment>> parts, SpatialReference spatialReference) : base(parts, spatialReference, true) { }

        internal override bool IsRing => true;

        internal override Geometry MapVertices(Func<MapPoint, MapPoint> map, SpatialReference spatialReference) =>
            new Polygon(DensifiedParts().Select(p => p.Select(map).ToList()).ToList(), spatialReference);

        internal static Polygon CreateFromCore(Polygon corePolygon) => corePolygon;
    }
}
