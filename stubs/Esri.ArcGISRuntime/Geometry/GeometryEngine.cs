// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Geometry): the geometry operations, computed with
// NetTopologySuite (planar relations), the Web Mercator formulas and Vincenty's geodesic formulas on WGS84.
using System;
using System.Collections.Generic;
using System.Linq;
using Nts = NetTopologySuite.Geometries;

namespace Esri.ArcGISRuntime.Geometry
{
    public static class GeometryEngine
    {
        private const double EarthRadius = 6378137.0;
        private const double MaxMercatorLatitude = 85.0511287798066;
        private static readonly Nts.GeometryFactory s_factory = Nts.GeometryFactory.Default;

        #region Projection

        /// <summary>
        /// Projects between WGS84 and Web Mercator (the only pair this stand-in knows); a geometry already in the
        /// output system is returned as it is.
        /// </summary>
        public static Geometry Project(Geometry geometry, SpatialReference outputSpatialReference)
        {
            if (geometry == null)
                throw new ArgumentNullException(nameof(geometry));
            if (outputSpatialReference == null)
                throw new ArgumentNullException(nameof(outputSpatialReference));
            if (geometry.SpatialReference == null)
                throw new ArgumentException("The geometry has no spatial reference.", nameof(geometry));
            if (geometry.SpatialReference.IsEqual(outputSpatialReference))
                return geometry;
            return geometry.MapVertices(ProjectPoint(geometry.SpatialReference, outputSpatialReference), outputSpatialReference);
        }

        private static Func<MapPoint, MapPoint> ProjectPoint(SpatialReference from, SpatialReference to)
        {
            if (from.Wkid == 4326 && to.IsWebMercator)
                return p =>
                {
                    var lat = Math.Max(-MaxMercatorLatitude, Math.Min(MaxMercatorLatitude, p.Y));
                    return new MapPoint(EarthRadius * p.X * Math.PI / 180.0, EarthRadius * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360.0)), p.Z, to);
                };
            if (from.IsWebMercator && to.Wkid == 4326)
                return p => new MapPoint(p.X / EarthRadius * 180.0 / Math.PI, (2 * Math.Atan(Math.Exp(p.Y / EarthRadius)) - Math.PI / 2) * 180.0 / Math.PI, p.Z, to);
            throw new NotSupportedException($"No projection from {from} to {to} in this stand-in.");
        }

        /// <summary>The second geometry in the first one's spatial reference, so both can be compared.</summary>
        private static Geometry Align(Geometry geometry, Geometry reference)
        {
            if (geometry.SpatialReference == null || reference.SpatialReference == null || geometry.SpatialReference.IsEqual(reference.SpatialReference))
                return geometry;
            return Project(geometry, reference.SpatialReference);
        }

        #endregion

        #region Relations (planar)

        public static bool Contains(Geometry geometry1, Geometry geometry2) => ToNts(geometry1).Contains(ToNts(Align(geometry2, geometry1)));

        public static bool Intersects(Geometry geometry1, Geometry geometry2) => ToNts(geometry1).Intersects(ToNts(Align(geometry2, geometry1)));

        public static bool Within(Geometry geometry1, Geometry geometry2) => ToNts(geometry1).Within(ToNts(Align(geometry2, geometry1)));

        public static Geometry Union(Geometry geometry1, Geometry geometry2) => FromNts(ToNts(geometry1).Union(ToNts(Align(geometry2, geometry1))), geometry1.SpatialReference);

        /// <summary>A point inside the polygon, suited to place its label.</summary>
        public static MapPoint LabelPoint(Polygon polygon)
        {
            var point = ToNts(polygon).InteriorPoint;
            return point == null || point.IsEmpty ? new MapPoint(double.NaN, double.NaN, polygon.SpatialReference) : new MapPoint(point.X, point.Y, polygon.SpatialReference);
        }

        /// <summary>
        /// The point of the geometry nearest to the given point, in the geometry's units. A point inside a polygon
        /// or envelope is its own nearest coordinate.
        /// </summary>
        public static ProximityResult NearestCoordinate(Geometry geometry, MapPoint point)
        {
            point = (MapPoint)Align(point, geometry);
            if ((geometry is Polygon || geometry is Envelope) && ToNts(geometry).Covers(ToNts(point)))
                return new ProximityResult(new MapPoint(point.X, point.Y, geometry.SpatialReference), 0, 0);

            ProximityResult best = null;
            var parts = Paths(geometry, out var rings);
            for (int partIndex = 0; partIndex < parts.Count; partIndex++)
            {
                var path = parts[partIndex];
                var segments = rings && path.Count > 2 ? path.Count : path.Count - 1;
                if (path.Count == 1)
                    best = Closer(best, path[0], point, 0, geometry.SpatialReference);
                for (int i = 0; i < segments; i++)
                {
                    var a = path[i];
                    var b = path[(i + 1) % path.Count];
                    var dx = b.X - a.X;
                    var dy = b.Y - a.Y;
                    var lengthSquared = dx * dx + dy * dy;
                    var t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / lengthSquared));
                    best = Closer(best, new MapPoint(a.X + t * dx, a.Y + t * dy, geometry.SpatialReference), point, i, geometry.SpatialReference);
                }
            }
            return best;
        }

        /// <summary>The vertex of the geometry nearest to the given point, in the geometry's units.</summary>
        public static ProximityResult NearestVertex(Geometry geometry, MapPoint point)
        {
            point = (MapPoint)Align(point, geometry);
            ProximityResult best = null;
            var parts = Paths(geometry, out _);
            for (int partIndex = 0; partIndex < parts.Count; partIndex++)
                for (int i = 0; i < parts[partIndex].Count; i++)
                    best = Closer(best, parts[partIndex][i], point, i, geometry.SpatialReference);
            return best;
        }

        private static ProximityResult Closer(ProximityResult best, MapPoint candidate, MapPoint point, int pointIndex, SpatialReference spatialReference)
        {
            var distance = Math.Sqrt((candidate.X - point.X) * (candidate.X - point.X) + (candidate.Y - point.Y) * (candidate.Y - point.Y));
            if (best != null && best.Distance <= distance)
                return best;
            return new ProximityResult(new MapPoint(candidate.X, candidate.Y, candidate.Z, spatialReference), distance, pointIndex);
        }

        private static List<List<MapPoint>> Paths(Geometry geometry, out bool rings)
        {
            rings = geometry is Polygon || geometry is Envelope;
            switch (geometry)
            {
                case Multipart multipart: return multipart.DensifiedParts().ToList();
                case Envelope envelope: return new List<List<MapPoint>> { envelope.Vertices().ToList() };
                default: return geometry.Vertices().Select(p => new List<MapPoint> { p }).ToList();
            }
        }

        #endregion

        #region Geodetic (WGS84 ellipsoid)

        /// <summary>
        /// Distance and azimuths between two points along the shortest path on the WGS84 ellipsoid. Great elliptic
        /// and the other curve types are answered with that geodesic too (they differ from it by far less than a
        /// meter over the distances of a town).
        /// </summary>
        public static GeodeticDistanceResult DistanceGeodetic(MapPoint point1, MapPoint point2, LinearUnit distanceUnit, AngularUnit azimuthUnit, GeodeticCurveType curveType)
        {
            var p1 = ToWgs84(point1);
            var p2 = ToWgs84(point2);
            Geodesy.Inverse(p1.Y, p1.X, p2.Y, p2.X, out var meters, out var azimuth1);
            return new GeodeticDistanceResult(distanceUnit.ConvertFromMeters(meters), distanceUnit, azimuthUnit.ConvertFromRadians(azimuth1));
        }

        /// <summary>Moves every point by the distance in the azimuth's direction (clockwise from north).</summary>
        public static IReadOnlyList<MapPoint> MoveGeodetic(IEnumerable<MapPoint> points, double distance, LinearUnit distanceUnit, double azimuth, AngularUnit azimuthUnit, GeodeticCurveType curveType)
        {
            var meters = distanceUnit.ToMeters(distance);
            var radians = azimuthUnit.ToRadians(azimuth);
            return points.Select(point =>
            {
                var p = ToWgs84(point);
                Geodesy.Direct(p.Y, p.X, radians, meters, out var lat, out var lon);
                var moved = new MapPoint(lon, lat, point.Z, SpatialReferences.Wgs84);
                return point.SpatialReference.IsEqual(moved.SpatialReference) ? moved : (MapPoint)Project(moved, point.SpatialReference);
            }).ToList();
        }

        private static MapPoint ToWgs84(MapPoint point)
        {
            if (point.SpatialReference == null)
                throw new ArgumentException("The point has no spatial reference.", nameof(point));
            return (MapPoint)Project(point, SpatialReferences.Wgs84);
        }

        #endregion

        #region NetTopologySuite conversion

        internal static Nts.Geometry ToNts(Geometry geometry)
        {
            switch (geometry)
            {
                case MapPoint p:
                    return p.IsEmpty ? (Nts.Geometry)s_factory.CreatePoint() : s_factory.CreatePoint(new Nts.Coordinate(p.X, p.Y));
                case Envelope e:
                    return e.IsEmpty ? (Nts.Geometry)s_factory.CreatePolygon() : s_factory.ToGeometry(new Nts.Envelope(e.XMin, e.XMax, e.YMin, e.YMax));
                case Multipoint m:
                    return s_factory.CreateMultiPointFromCoords(m.Points.Select(Coordinate).ToArray());
                case Polyline line:
                    return s_factory.CreateMultiLineString(line.DensifiedParts().Where(p => p.Count > 0)
                        .Select(p => s_factory.CreateLineString(p.Select(Coordinate).Concat(p.Count == 1 ? new[] { Coordinate(p[0]) } : new Nts.Coordinate[0]).ToArray())).ToArray());
                case Polygon polygon:
                    // Rings combine by the even-odd rule: a ring inside another one cuts a hole into it.
                    Nts.Geometry result = s_factory.CreatePolygon();
                    foreach (var ring in polygon.DensifiedParts().Where(p => p.Count >= 3))
                    {
                        Nts.Geometry ringPolygon = s_factory.CreatePolygon(ring.Select(Coordinate).Concat(new[] { Coordinate(ring[0]) }).ToArray());
                        if (!ringPolygon.IsValid)
                            ringPolygon = ringPolygon.Buffer(0);
                        result = result.IsEmpty ? ringPolygon : result.SymmetricDifference(ringPolygon);
                    }
                    return result;
                default:
                    throw new NotSupportedException(geometry?.GetType().Name ?? "null");
            }
        }

        private static Nts.Coordinate Coordinate(MapPoint p) => new Nts.Coordinate(p.X, p.Y);

        internal static Geometry FromNts(Nts.Geometry geometry, SpatialReference spatialReference)
        {
            MapPoint Point(Nts.Coordinate c) => new MapPoint(c.X, c.Y, spatialReference);
            switch (geometry)
            {
                case Nts.Point p:
                    return p.IsEmpty ? new MapPoint(double.NaN, double.NaN, spatialReference) : Point(p.Coordinate);
                case Nts.MultiPoint mp:
                    return new Multipoint(mp.Coordinates.Select(Point), spatialReference);
                case Nts.LineString ls:
                    return new Polyline(new[] { ls.Coordinates.Select(Point) }, spatialReference);
                case Nts.MultiLineString mls:
                    return new Polyline(mls.Geometries.Select(g => g.Coordinates.Select(Point)), spatialReference);
                default:
                    // Shells run clockwise and holes counter-clockwise, as in the runtime's polygons.
                    var rings = new List<IEnumerable<MapPoint>>();
                    foreach (var polygon in Enumerable.Range(0, geometry.NumGeometries).Select(geometry.GetGeometryN).OfType<Nts.Polygon>())
                    {
                        rings.Add(Oriented(polygon.Shell.Coordinates, clockwise: true).Select(Point));
                        rings.AddRange(polygon.Holes.Select(h => Oriented(h.Coordinates, clockwise: false).Select(Point)));
                    }
                    return new Polygon(rings, spatialReference);
            }
        }

        private static Nts.Coordinate[] Oriented(Nts.Coordinate[] ring, bool clockwise) =>
            NetTopologySuite.Algorithm.Orientation.IsCCW(ring) == clockwise ? Enumerable.Reverse(ring).ToArray() : ring;

        #endregion
    }

    /// <summary>Vincenty's inverse and direct solutions of the geodesic on the WGS84 ellipsoid (angles in radians/degrees as named).</summary>
    internal static class Geodesy
    {
        private const double A = 6378137.0;
        private const double F = 1 / 298.257223563;
        private const double B = A * (1 - F);

        /// <summary>Distance in meters and the forward azimuth at point 1 (radians, clockwise from north).</summary>
        internal static void Inverse(double lat1Deg, double lon1Deg, double lat2Deg, double lon2Deg, out double distance, out double azimuth1)
        {
            var l = (lon2Deg - lon1Deg) * Math.PI / 180;
            var u1 = Math.Atan((1 - F) * Math.Tan(lat1Deg * Math.PI / 180));
            var u2 = Math.Atan((1 - F) * Math.Tan(lat2Deg * Math.PI / 180));
            double sinU1 = Math.Sin(u1), cosU1 = Math.Cos(u1), sinU2 = Math.Sin(u2), cosU2 = Math.Cos(u2);

            double lambda = l, sinSigma = 0, cosSigma = 1, sigma = 0, cosSqAlpha = 1, cos2SigmaM = 0, sinLambda, cosLambda;
            for (int i = 0; i < 200; i++)
            {
                sinLambda = Math.Sin(lambda);
                cosLambda = Math.Cos(lambda);
                sinSigma = Math.Sqrt(Sq(cosU2 * sinLambda) + Sq(cosU1 * sinU2 - sinU1 * cosU2 * cosLambda));
                if (sinSigma == 0)
                {
                    distance = 0;
                    azimuth1 = 0;
                    return;
                }
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                var sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1 - sinAlpha * sinAlpha;
                cos2SigmaM = cosSqAlpha != 0 ? cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha : 0;
                var c = F / 16 * cosSqAlpha * (4 + F * (4 - 3 * cosSqAlpha));
                var previous = lambda;
                lambda = l + (1 - c) * F * sinAlpha * (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
                if (Math.Abs(lambda - previous) < 1e-12)
                    break;
            }

            var uSq = cosSqAlpha * (A * A - B * B) / (B * B);
            var bigA = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            var bigB = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
            var deltaSigma = bigB * sinSigma * (cos2SigmaM + bigB / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                - bigB / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
            distance = B * bigA * (sigma - deltaSigma);

            sinLambda = Math.Sin(lambda);
            cosLambda = Math.Cos(lambda);
            azimuth1 = Math.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda);
        }

        /// <summary>The point reached from (lat1, lon1) in degrees after distance meters at the azimuth (radians, clockwise from north).</summary>
        internal static void Direct(double lat1Deg, double lon1Deg, double azimuth, double distance, out double lat2Deg, out double lon2Deg)
        {
            double sinAlpha1 = Math.Sin(azimuth), cosAlpha1 = Math.Cos(azimuth);
            var tanU1 = (1 - F) * Math.Tan(lat1Deg * Math.PI / 180);
            var cosU1 = 1 / Math.Sqrt(1 + tanU1 * tanU1);
            var sinU1 = tanU1 * cosU1;
            var sigma1 = Math.Atan2(tanU1, cosAlpha1);
            var sinAlpha = cosU1 * sinAlpha1;
            var cosSqAlpha = 1 - sinAlpha * sinAlpha;
            var uSq = cosSqAlpha * (A * A - B * B) / (B * B);
            var bigA = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            var bigB = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));

            var sigma = distance / (B * bigA);
            double cos2SigmaM = 0, sinSigma = 0, cosSigma = 1;
            for (int i = 0; i < 200; i++)
            {
                cos2SigmaM = Math.Cos(2 * sigma1 + sigma);
                sinSigma = Math.Sin(sigma);
                cosSigma = Math.Cos(sigma);
                var deltaSigma = bigB * sinSigma * (cos2SigmaM + bigB / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                    - bigB / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
                var previous = sigma;
                sigma = distance / (B * bigA) + deltaSigma;
                if (Math.Abs(sigma - previous) < 1e-12)
                    break;
            }

            var tmp = sinU1 * sinSigma - cosU1 * cosSigma * cosAlpha1;
            var lat2 = Math.Atan2(sinU1 * cosSigma + cosU1 * sinSigma * cosAlpha1, (1 - F) * Math.Sqrt(sinAlpha * sinAlpha + tmp * tmp));
            var lambda = Math.Atan2(sinSigma * sinAlpha1, cosU1 * cosSigma - sinU1 * sinSigma * cosAlpha1);
            var c = F / 16 * cosSqAlpha * (4 + F * (4 - 3 * cosSqAlpha));
            var l = lambda - (1 - c) * F * sinAlpha * (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
            lat2Deg = lat2 * 180 / Math.PI;
            lon2Deg = lon1Deg + l * 180 / Math.PI;
            if (lon2Deg > 180) lon2Deg -= 360;
            if (lon2Deg < -180) lon2Deg += 360;
        }

        private static double Sq(double x) => x * x;
    }
}
