using System.Collections.Generic;
using Esri.ArcGISRuntime.Geometry;
using Xunit;

namespace Esri.ArcGISRuntime.Tests
{
    /// <summary>The geometry calls awm makes on the map engine stand-in.</summary>
    public class GeometryEngineTests
    {
        private static MapPoint Wgs(double lon, double lat) => new MapPoint(lon, lat, SpatialReferences.Wgs84);

        [Theory]
        [InlineData(180, 0, 20037508.342789244, 0)]
        [InlineData(0, 85.0511287798066, 0, 20037508.342789244)]
        [InlineData(-90, -45, -10018754.171394622, -5621521.486192066)]
        public void Project_Wgs84ToWebMercator(double lon, double lat, double x, double y)
        {
            var projected = (MapPoint)GeometryEngine.Project(Wgs(lon, lat), SpatialReferences.WebMercator);

            Assert.Equal(x, projected.X, 3);
            Assert.Equal(y, projected.Y, 3);
            Assert.True(projected.SpatialReference.IsEqual(SpatialReferences.WebMercator));
        }

        [Fact]
        public void Project_VisibleAreaBackToWgs84_GivesTheExtentInDegrees()
        {
            var area = new Polygon(new[] { Wgs(11.5, 48.1), Wgs(11.5, 48.2), Wgs(11.7, 48.2), Wgs(11.7, 48.1) });
            var mercator = GeometryEngine.Project(area, SpatialReference.Create(102100));

            var extent = GeometryEngine.Project(mercator, SpatialReferences.Wgs84).Extent;

            Assert.Equal(11.5, extent.XMin, 9);
            Assert.Equal(48.2, extent.YMax, 9);
        }

        [Fact]
        public void Project_UnknownPair_Throws()
        {
            Assert.Throws<System.NotSupportedException>(() => GeometryEngine.Project(Wgs(1, 1), SpatialReference.Create(31287)));
        }

        [Theory]
        [InlineData(0, 0, 1, 0, 111319.49079327357, 90)]   // one degree along the equator (a * pi / 180)
        [InlineData(0, 0, 0, 1, 110574.38855779878, 0)]    // one degree along the meridian
        [InlineData(144.42486788888888, -37.951033416666665, 143.92649552777777, -37.65282113888889, 54972.271, -53.1320)] // Vincenty's Flinders Peak - Buninyong
        public void DistanceGeodetic_MetersAndAzimuth(double lon1, double lat1, double lon2, double lat2, double meters, double azimuthDegrees)
        {
            var result = GeometryEngine.DistanceGeodetic(Wgs(lon1, lat1), Wgs(lon2, lat2), LinearUnits.Meters, AngularUnits.Degrees, GeodeticCurveType.GreatElliptic);

            Assert.Equal(meters, result.Distance, 2);
            Assert.Equal(azimuthDegrees, result.Azimuth1, 3);
        }

        [Fact]
        public void DistanceGeodetic_UsesTheRequestedUnits()
        {
            var result = GeometryEngine.DistanceGeodetic(Wgs(0, 0), Wgs(1, 0), LinearUnits.Meters, AngularUnits.Grads, GeodeticCurveType.Geodesic);

            Assert.Equal(100, result.Azimuth1, 6);
            Assert.Equal(-100, result.Azimuth2, 6);
        }

        [Fact]
        public void MoveGeodetic_ReachesThePointDistanceGeodeticMeasured()
        {
            var start = Wgs(11.5755, 48.1372);
            var target = Wgs(11.6, 48.15);
            var measured = GeometryEngine.DistanceGeodetic(start, target, LinearUnits.Meters, AngularUnits.Degrees, GeodeticCurveType.Geodesic);

            var moved = GeometryEngine.MoveGeodetic(new List<MapPoint> { start }, measured.Distance, LinearUnits.Meters, measured.Azimuth1, AngularUnits.Degrees, GeodeticCurveType.GreatElliptic)[0];

            Assert.Equal(target.X, moved.X, 9);
            Assert.Equal(target.Y, moved.Y, 9);
        }

        [Fact]
        public void MoveGeodetic_KeepsThePointsSpatialReference()
        {
            var start = (MapPoint)GeometryEngine.Project(Wgs(0, 0), SpatialReferences.WebMercator);

            var moved = GeometryEngine.MoveGeodetic(new[] { start }, 111319.49079327357, LinearUnits.Meters, 90, AngularUnits.Degrees, GeodeticCurveType.Geodesic)[0];

            Assert.True(moved.SpatialReference.IsEqual(SpatialReferences.WebMercator));
            Assert.Equal(111319.49079327357, moved.X, 3);
        }

        [Theory]
        [InlineData(5, 5, true)]
        [InlineData(15, 5, false)]
        [InlineData(5, 5.5, true)]
        [InlineData(3.5, 3.5, false)] // inside the hole
        public void Contains_PointInPolygonWithHole(double x, double y, bool expected)
        {
            var outer = new[] { Wgs(0, 0), Wgs(0, 10), Wgs(10, 10), Wgs(10, 0) };
            var hole = new[] { Wgs(3, 3), Wgs(4, 3), Wgs(4, 4), Wgs(3, 4) };
            var polygon = new Polygon(new[] { outer, hole });

            Assert.Equal(expected, GeometryEngine.Contains(polygon, Wgs(x, y)));
        }

        [Fact]
        public void Contains_ProjectsTheSecondGeometry()
        {
            var square = new Polygon(new[] { Wgs(11, 48), Wgs(11, 49), Wgs(12, 49), Wgs(12, 48) });
            var inside = GeometryEngine.Project(Wgs(11.5, 48.5), SpatialReferences.WebMercator);

            Assert.True(GeometryEngine.Contains(square, inside));
        }

        [Theory]
        [InlineData(2, 2, 3, 3, true)]
        [InlineData(5, 5, 6, 6, false)]
        public void Intersects_Envelopes(double xMin, double yMin, double xMax, double yMax, bool expected)
        {
            var visibleArea = new Envelope(0, 0, 4, 4, SpatialReferences.Wgs84);

            Assert.Equal(expected, GeometryEngine.Intersects(visibleArea, new Envelope(xMin, yMin, xMax, yMax, SpatialReferences.Wgs84)));
        }

        [Fact]
        public void NearestCoordinate_OnASegment()
        {
            var line = new Polyline(new[] { Wgs(0, 0), Wgs(10, 0) });

            var result = GeometryEngine.NearestCoordinate(line, Wgs(3, 4));

            Assert.Equal(3, result.Coordinate.X, 9);
            Assert.Equal(0, result.Coordinate.Y, 9);
            Assert.Equal(4, result.Distance, 9);
        }

        [Fact]
        public void NearestCoordinate_BeyondTheEndIsTheEndPoint()
        {
            var line = new Polyline(new[] { Wgs(0, 0), Wgs(10, 0) });

            var result = GeometryEngine.NearestCoordinate(line, Wgs(13, 4));

            Assert.Equal(10, result.Coordinate.X, 9);
            Assert.Equal(5, result.Distance, 9);
        }

        [Fact]
        public void LabelPoint_LiesInsideAConcavePolygon()
        {
            var l = new Polygon(new[] { Wgs(0, 0), Wgs(0, 10), Wgs(2, 10), Wgs(2, 2), Wgs(10, 2), Wgs(10, 0) });

            Assert.True(GeometryEngine.Contains(l, GeometryEngine.LabelPoint(l)));
        }

        [Fact]
        public void Union_OfTwoOverlappingSquares_CoversBoth()
        {
            var a = new Polygon(new[] { Wgs(0, 0), Wgs(0, 2), Wgs(2, 2), Wgs(2, 0) });
            var b = new Polygon(new[] { Wgs(1, 1), Wgs(1, 3), Wgs(3, 3), Wgs(3, 1) });

            var union = GeometryEngine.Union(a, b);

            Assert.True(GeometryEngine.Contains(union, Wgs(0.5, 0.5)));
            Assert.True(GeometryEngine.Contains(union, Wgs(2.5, 2.5)));
            Assert.False(GeometryEngine.Contains(union, Wgs(2.5, 0.5)));
        }

        [Fact]
        public void Polygon_FromCircleSegment_HasTheCircleExtent()
        {
            var circle = new Polygon(new List<Segment> { new EllipticArcSegment(Wgs(10, 50), 0, 0.01, 1, 0, 2 * System.Math.PI, SpatialReferences.Wgs84) });

            var extent = circle.Extent;

            Assert.Equal(9.99, extent.XMin, 9);
            Assert.Equal(50.01, extent.YMax, 9);
            Assert.True(GeometryEngine.Contains(circle, Wgs(10.005, 50)));
        }
    }
}
