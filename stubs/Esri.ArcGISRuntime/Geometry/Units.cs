// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Geometry): linear and angular units and the geodetic results.
namespace Esri.ArcGISRuntime.Geometry
{
    public class LinearUnit
    {
        internal LinearUnit(string name, double metersPerUnit)
        {
            Name = name;
            MetersPerUnit = metersPerUnit;
        }

        public string Name { get; }

        internal double MetersPerUnit { get; }

        public double ToMeters(double value) => value * MetersPerUnit;

        public double ConvertFromMeters(double meters) => meters / MetersPerUnit;
    }

    public static class LinearUnits
    {
        public static LinearUnit Meters { get; } = new LinearUnit("Meters", 1.0);
    }

    public class AngularUnit
    {
        internal AngularUnit(string name, double radiansPerUnit)
        {
            Name = name;
            RadiansPerUnit = radiansPerUnit;
        }

        public string Name { get; }

        internal double RadiansPerUnit { get; }

        public double ToRadians(double value) => value * RadiansPerUnit;

        public double ConvertFromRadians(double radians) => radians / RadiansPerUnit;
    }

    public static class AngularUnits
    {
        public static AngularUnit Degrees { get; } = new AngularUnit("Degrees", System.Math.PI / 180.0);
        public static AngularUnit Grads { get; } = new AngularUnit("Grads", System.Math.PI / 200.0);
    }

    public enum GeodeticCurveType
    {
        Geodesic = 0,
        Loxodrome = 1,
        GreatElliptic = 2,
        NormalSection = 3,
        ShapePreserving = 4,
    }

    public sealed class GeodeticDistanceResult
    {
        internal GeodeticDistanceResult(double distance, LinearUnit distanceUnit, double azimuth1)
        {
            Distance = distance;
            DistanceUnit = distanceUnit;
            Azimuth1 = azimuth1;
        }

        public double Distance { get; }
        public LinearUnit DistanceUnit { get; }
        /// <summary>Direction at the first point towards the second, clockwise from north.</summary>
        public double Azimuth1 { get; }
    }

    public sealed class ProximityResult
    {
        internal ProximityResult(MapPoint coordinate, double distance, int pointIndex)
        {
            Coordinate = coordinate;
            Distance = distance;
            PointIndex = pointIndex;
        }

        public MapPoint Coordinate { get; }
        /// <summary>Planar distance in the units of the geometry's spatial reference.</summary>
        public double Distance { get; }
        public int PointIndex { get; }
    }
}
