// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Geometry): immutable geometry values that hold what they are given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.Geometry
{
    public abstract class Geometry
    {
        protected Geometry(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        public abstract bool IsEmpty { get; }

        public virtual bool HasZ => Vertices().Any(p => !double.IsNaN(p.Z));

        /// <summary>The smallest envelope around all vertices (curves are followed through their densified points).</summary>
        public virtual Envelope Extent
        {
            get
            {
                var points = Vertices().ToList();
                if (points.Count == 0)
                    return new Envelope(double.NaN, double.NaN, double.NaN, double.NaN, SpatialReference);
                var zValues = points.Where(p => !double.IsNaN(p.Z)).Select(p => p.Z).ToList();
                return new Envelope(points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y),
                    zValues.Count == 0 ? double.NaN : zValues.Min(), zValues.Count == 0 ? double.NaN : zValues.Max(), SpatialReference);
            }
        }

        /// <summary>All vertices, curve segments densified.</summary>
        internal abstract IEnumerable<MapPoint> Vertices();

        /// <summary>The same kind of geometry with every vertex mapped (curves become densified lines).</summary>
        internal abstract Geometry MapVertices(Func<MapPoint, MapPoint> map, SpatialReference spatialReference);

        internal Geometry CoreGeometry => this;
    }

    public class MapPoint : Geometry
    {
        public MapPoint(double x, double y) : this(x, y, double.NaN, null) { }

        public MapPoint(double x, double y, SpatialReference spatialReference) : this(x, y, double.NaN, spatialReference) { }

        public MapPoint(double x, double y, double z) : this(x, y, z, null) { }

        public MapPoint(double x, double y, double z, SpatialReference spatialReference) : base(spatialReference)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public override bool HasZ => !double.IsNaN(Z);

        public override bool IsEmpty => double.IsNaN(X) || double.IsNaN(Y);

        internal override IEnumerable<MapPoint> Vertices()
        {
            if (!IsEmpty)
                yield return this;
        }

        internal override Geometry MapVertices(Func<MapPoint, MapPoint> map, SpatialReference spatialReference) => IsEmpty ? new MapPoint(X, Y, Z, spatialReference) : map(this);

        internal CorePoint CorePoint => new CorePoint(X, Y, Z) { SpatialReference = SpatialReference };

        internal static MapPoint CreateFromCore(CorePoint corePoint) => corePoint == null ? null : new MapPoint(corePoint.X, corePoint.Y, corePoint.Z, corePoint.SpatialReference);

        public override string ToString() => $"MapPoint[X={X}, Y={Y}" + (HasZ ? $", Z={Z}" : "") + $", {SpatialReference}]";
    }

    public class Envelope : Geometry
    {
        public Envelope(MapPoint point1, MapPoint point2)
            : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y),
                  MinOrNaN(point1.Z, point2.Z), MaxOrNaN(point1.Z, point2.Z), point1.SpatialReference ?? point2.SpatialReference)
        {
        }

        public Envelope(double x1, double y1, double x2, double y2, SpatialReference spatialReference)
            : this(x1, y1, x2, y2, double.NaN, double.NaN, spatialReference)
        {
        }

        /// <summary>The corners may come in any order; the envelope is normalised to min/max.</summary>
        public Envelope(double xMin, double yMin, double xMax, double yMax, double zMin, double zMax, SpatialReference spatialReference) : base(spatialReference)
        {
            XMin = Math.Min(xMin, xMax);
            XMax = Math.Max(xMin, xMax);
            YMin = Math.Min(yMin, yMax);
            YMax = Math.Max(yMin, yMax);
            ZMin = MinOrNaN(zMin, zMax);
            ZMax = MaxOrNaN(zMin, zMax);
        }

        public Envelope(MapPoint center, double width, double height)
            : this(center.X - width / 2, center.Y - height / 2, center.X + width / 2, center.Y + height / 2, center.SpatialReference)
        {
        }

        public Envelope(MapPoint center, double width, double height, double depth)
            : this(center.X - width / 2, center.Y - height / 2, center.X + width / 2, center.Y + height / 2, center.Z - depth / 2, center.Z + depth / 2, center.SpatialReference)
        {
        }

        private static double MinOrNaN(double a, double b) => double.IsNaN(a) ? b : double.IsNaN(b) ? a : Math.Min(a, b);

        private static double MaxOrNaN(double a, double b) => double.IsNaN(a) ? b : double.IsNaN(b) ? a : Math.Max(a, b);

        public double XMin { get; }
        public double YMin { get; }
        public double XMax { get; }
        public double YMax { get; }
        public double ZMin { get; }
        public double ZMax { get; }

        public double Width => XMax - XMin;

        public double Height => YMax - YMin;

        public override bool IsEmpty => double.IsNaN(XMin) || double.IsNaN(YMin) || double.IsNaN(XMax) || double.IsNaN(YMax);

        public override Envelope Extent => this;

        public MapPoint GetCenter() => new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);

        /// <summary>The four corners, clockwise from the lower left.</summary>
        internal IReadOnlyList<MapPoint> Corners() => new[]
        {
            new MapPoint(XMin, YMin, SpatialReference), new MapPoint(XMin, YMax, SpatialReference),
            new MapPoint(XMax, YMax, SpatialReference), new MapPoint(XMax, YMin, SpatialReference),
        };

        internal override IEnumerable<MapPoint> Vertices() => IsEmpty ? Enumerable.Empty<MapPoint>() : Corners();

        /// <summary>The mapped corners' extent (a projected envelope is the envelope around its projected outline).</summary>
        internal override Geometry MapVertices(Func<MapPoint, MapPoint> map, SpatialReference spatialReference)
        {
            if (IsEmpty)
                return new Envelope(XMin, YMin, XMax, YMax, spatialReference);
            var outline = new Polygon(Corners(), SpatialReference).MapVertices(map, spatialReference);
            var extent = outline.Extent;
            return new Envelope(extent.XMin, extent.YMin, extent.XMax, extent.YMax, ZMin, ZMax, spatialReference);
        }
    }

    public class Multipoint : Geometry
    {
        private readonly List<MapPoint> _points;

        public Multipoint(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(spatialReference ?? points.FirstOrDefault()?.SpatialReference)
        {
            _points = points.ToList();
        }

        public IReadOnlyList<MapPoint> Points => _points;

        public override bool IsEmpty => _points.Count == 0;

        internal override IEnumerable<MapPoint> Vertices() => _points;

        internal override Geometry MapVertices(Func<MapPoint, MapPoint> map, SpatialReference spatialReference) => new Multipoint(_points.Select(map), spatialReference);
    }
}
