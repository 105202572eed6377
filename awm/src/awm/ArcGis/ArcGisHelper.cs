/*
 * Wraps the ArcGIS Runtime GeometryEngine with helpers for the project's own point, line and
 * envelope types: geodetic distances, nearest point, line and segment searches, shapes built
 * around a center, unions and view checks. The class holds no state, and each method takes
 * geometry in, calls GeometryEngine and wraps the result back into the project's MapPoint or
 * Envelope types where needed. Neighbourhood searches test candidates in parallel and sort hits by
 * geodetic distance in meters, while the nearest-segment searches compare the planar distances
 * NearestCoordinate reports. Shapes come either from MoveGeodetic with meter offsets or from
 * elliptic arcs sized through MetersToAngle.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.RoadNetworks;
using log4net;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Envelope = zalnetec.awm.ArcGis.Objects.Envelope;
using MapPoint = zalnetec.awm.ArcGis.Objects.MapPoint;
using Polyline = zalnetec.awm.ArcGis.Objects.Polyline;
using Polygon = Esri.ArcGISRuntime.Geometry.Polygon;
using Node = zalnetec.awm.Transport.Node;

namespace zalnetec.awm.ArcGis
{
    public static class ArcGisHelper
    {
        /// <summary>
        /// Umrechnung von Metern in Winkelgrad. 
        ///
        /// Hinweis: Die Funktion funktioniert nur tendenziell, da mit dieser keine absolut behaftete Umrechnung möglich ist! Die Umrechnung ist eine Annahme des geom. Faktors.
        /// </summary>
        /// <param name="meters">Metrische Länge (Meter)</param>
        /// <returns>Winkel Grad</returns>
        public static double MetersToAngle(double meters)
        {
            // The result grows linearly with meters, so doubling the length doubles the angle.
            return meters * 180.0 / (Zalnetec.Library.Constants.EARTH_RADIUS * Math.PI) * 0.75; // Wichtig: 0.75 ist ein geometrischer Umrechnungsfaktor (Annahme), da das Diameter überschätzt wird
        }

        /// <summary>
        /// Berechnet die Winkel zwischen den übergebenen Punkten zur Y-Achse (clockwise)
        /// </summary>
        /// <param name="start">Startpunkt</param>
        /// <param name="end">Endpunkt</param>
        public static double GetAngle(MapPoint start, MapPoint end)
        {
            var xDiff = end.X - start.X;
            var yDiff = end.Y - start.Y;

            // Atan2 takes the x difference first, so the angle is measured from the positive Y
            // axis, clockwise, in degrees between -180 and 180. For a start at (0,0), an end at
            // (1,0) gives 90, (0,-1) gives 180 and (-1,0) gives -90.
            return Math.Atan2(xDiff, yDiff) * 180 / Math.PI;
        }

        #region Funktionen
        /// <summary>
        /// Ermittelt Punkt auf Polygonebene
        /// </summary>
        public static MapPoint GetLabelPoint(Polygon polygon)
        {
            return new MapPoint(GeometryEngine.LabelPoint(polygon));
        }

        /// <summary>
        /// Finds a center that leans toward dense groups of points rather than the plain mean,
        /// using planar coordinate distances, not meters.
        /// </summary>
        public static MapPoint GetWeightedCenter<T>(this List<T> points, double power = 2, int iterations = 3) where T : PointObject
        {
            if (points == null || !points.Any())
            {
                // A null or empty list yields the origin instead of throwing on Average.
                return new MapPoint(0, 0);
            }

            // The plain mean is the starting estimate; with iterations set to 0 it is returned
            // unchanged.
            double x = points.Average(p => p.Location.X);
            double y = points.Average(p => p.Location.Y);

            for (int i = 0; i < iterations; i++)
            {
                List<double> weights = new List<double>();

                foreach (var p in points)
                {
                    var dx = p.Location.X - x;
                    var dy = p.Location.Y - y;

                    var distance = Math.Sqrt(dx * dx + dy * dy);
                    // Points near the current estimate weigh close to 1 and far points fall off
                    // with distance to the given power; each weight is above 0, so weightSum never
                    // becomes 0.
                    var weight = 1.0 / (1.0 + Math.Pow(distance, power));

                    weights.Add(weight);
                }

                var weightSum = weights.Sum();
                // With points (0,0), (0,0) and (10,0) and power 2, the mean x is 3.33, the weights
                // are about 0.083, 0.083 and 0.022, and the new x is 0.22 / 0.187, about 1.18,
                // pulled toward the pair.
                x = points.Zip(weights, (p, w) => p.Location.X * w).Sum() / weightSum;
                y = points.Zip(weights, (p, w) => p.Location.Y * w).Sum() / weightSum;
            }

            return new MapPoint(x, y);
        }

        /// <summary>
        /// Projiziert die übergebene Geometry in outputSpatialReference
        /// </summary>
        public static Geometry Project(this Geometry geometry, SpatialReference outputSpatialReference)
        {
            return GeometryEngine.Project(geometry, outputSpatialReference);
        }

        /// <summary>
        /// Erstellt eine begrenze um die übergebenen Punkte
        /// </summary>
        public static Envelope Extent<T>(this IEnumerable<T> list) where T : PointObject
        {
            // The points are joined into a polyline only to borrow its extent; the order of the
            // points does not matter for the bounds.
            var line = new zalnetec.awm.ArcGis.Objects.Polyline(list.Select(l => l.Location));
            var arcgisEnv = line.Extent;

            // The Z range is carried over, so the envelope keeps any height span of the points.
            return new Envelope(arcgisEnv.XMin, arcgisEnv.YMin, arcgisEnv.XMax, arcgisEnv.YMax, arcgisEnv.ZMin, arcgisEnv.ZMax);
        }

        /// <summary>
        /// Ermittelt den nächstgelegenen Punkt vom übergebenen Pukt
        /// </summary>
        public static (T Element, int Index, double Distance) GetNearestPoint<T>(this MapPoint location, IList<T> candidates, double maxDistance) where T : PointObject
        {
            // When nothing lies within maxDistance this yields the default tuple, a null element
            // with index 0 and distance 0, so callers must check Element rather than Index.
            return ArcGisHelper.GetNeighbourhoodPoints(location, candidates, maxDistance).FirstOrDefault();
        }

        /// <summary>
        /// Ermittelt die nächstgelegene Linie vom übergebenen Pukt
        /// </summary>
        public static (T Element, int Index, double Distance) GetNearestLine<T>(this MapPoint location, IList<T> candidates, double maxDistance) where T : LineObject
        {
            return ArcGisHelper.GetNeighbourhoodLines(location, candidates, maxDistance).FirstOrDefault();
        }

        /// <summary>
        /// Berechnet eine Liste der dem übergebenen Punkt nächstgelegenen Punkte
        /// </summary>
        public static IList<(T Element, int Index, double Distance)> GetNeighbourhoodPoints<T>(this MapPoint location, IList<T> candidates, double maxDistance) where T : PointObject
        {
            var neighbourhood = new ConcurrentBag<(T element, int index, double distance)>();

            Parallel.For(0, candidates.Count, (i) =>
            {
                // The distance is geodetic, in meters; the angular unit only affects the azimuths
                // in the result, which are not used.
                var distanceResult = GeometryEngine.DistanceGeodetic(location, candidates[i].Location, LinearUnits.Meters, AngularUnits.Grads, GeodeticCurveType.GreatElliptic);

                // The limit is inclusive, so a candidate exactly at maxDistance is kept.
                if (distanceResult.Distance <= maxDistance)
                {
                    // Index is the position in candidates, letting callers find the entry again.
                    neighbourhood.Add((candidates[i], i, distanceResult.Distance));
                }
            });

            // The bag is filled by parallel threads in no fixed order, so the sort gives the list
            // its nearest-first order; ties come out in no fixed order.
            return neighbourhood.OrderBy(i => i.distance).ToList();
        }

        /// <summary>
        /// Berechnet eine Liste der dem übergebenen Punkt nächstgelegenen Linien
        /// </summary>
        public static IList<(T element, int index, double distance)> GetNeighbourhoodLines<T>(this MapPoint location, IList<T> candidates, double maxDistance) where T : LineObject
        {
            var neighbourhood = new ConcurrentBag<(T element, int index, double distance)>();

            Parallel.For(0, candidates.Count, (i) =>
            {
                // NearestCoordinate measures planar distance in the units of the line's
                // coordinates and not in meters, so the geodetic distance to the nearest
                // coordinate is compared with maxDistance, in meters.
                var nearestCoordinateResult = GeometryEngine.NearestCoordinate(new zalnetec.awm.ArcGis.Objects.Polyline(candidates[i].GetCoordinates().Select(ll => new PointObject(ll).Location)), location);
                // A candidate for which no nearest coordinate is found is skipped instead of
                // failing the whole search.
                if (nearestCoordinateResult == null)
                {
                    return;
                }

                var distanceResult = GeometryEngine.DistanceGeodetic(location, nearestCoordinateResult.Coordinate, LinearUnits.Meters, AngularUnits.Grads, GeodeticCurveType.GreatElliptic);
                if (distanceResult.Distance <= maxDistance)
                {
                    neighbourhood.Add((candidates[i], i, distanceResult.Distance));
                }
            });

            // Sorted nearest first, so GetNearestLine takes the closest line through
            // FirstOrDefault.
            return neighbourhood.OrderBy(i => i.distance).ToList();
        }

        /// <summary>
        /// Ermittelt das nächstgelegene Liniensegment einer Liste von Punkten
        /// </summary>
        public static ((T From, T To) Segment, MapPoint Location) GetNearestSegmentFromPoints<T>(MapPoint location, IList<T> candidates, out double nearestDistance, bool searchFromLastToFirst = true) where T : PointObject
        {
            // nearestDistance is the planar distance NearestCoordinate reports, in coordinate
            // units, and stays at double.MaxValue when no segment is found.
            nearestDistance = double.MaxValue;

            // With the closing segment from last to first, at least three points are needed to
            // form a ring; without it, two points already form one segment.
            if ((searchFromLastToFirst && candidates.Count <= 2) || (!searchFromLastToFirst && candidates.Count <= 1))
            {
                return ((default(T), default(T)), null);
            }

            T nearestFrom = default(T);
            T nearestTo = default(T);
            MapPoint nearestCoord = null;

            for (int i = 0; i < candidates.Count - 1; i++)
            {
                // Each pair of neighbouring points forms one segment; the strict comparison below
                // keeps the earlier segment when two are equally near.
                var fragementResult = GeometryEngine.NearestCoordinate(new Polyline(new List<MapPoint>() { candidates[i].Location, candidates[i + 1].Location }), location);

                if (fragementResult != null && fragementResult.Distance < nearestDistance)
                {
                    nearestCoord = new MapPoint(fragementResult.Coordinate.X, fragementResult.Coordinate.Y);
                    nearestDistance = fragementResult.Distance;
                    nearestFrom = candidates[i];
                    nearestTo = candidates[i + 1];
                }
            }

            if (searchFromLastToFirst)
            {
                // The closing segment from the last point back to the first is checked only after
                // the open chain, so on a tie an open segment wins.
                var fragementResultFirstLast = GeometryEngine.NearestCoordinate(new Polyline(new List<MapPoint>() { candidates.Last().Location, candidates.First().Location }), location);

                if (fragementResultFirstLast != null && fragementResultFirstLast.Distance < nearestDistance)
                {
                    nearestCoord = new MapPoint(fragementResultFirstLast.Coordinate.X, fragementResultFirstLast.Coordinate.Y);
                    nearestDistance = fragementResultFirstLast.Distance;
                    nearestFrom = candidates.Last();
                    nearestTo = candidates.First();
                }
            }

            // Only X and Y of the nearest coordinate are copied into the returned point.
            return ((nearestFrom, nearestTo), nearestCoord);
        }

        /// <summary>
        /// Ermittelt das nächstgelegene Liniensegment einer Liste von Arcs
        /// </summary>
        public static ((Node From, Node To) Segment, MapPoint Location) GetNearestSegmentFromArcs(MapPoint location, IList<Arc> candidates, out Arc nearestArc, out double nearestDistance)
        {
            nearestArc = null;
            nearestDistance = double.MaxValue;

            // An empty list returns null nodes and point, with nearestArc null and nearestDistance
            // at double.MaxValue.
            if (!candidates.Any())
            {
                return ((null, null), null);
            }

            Node nearestFrom = null;
            Node nearestTo = null;
            MapPoint nearestCoord = null;

            foreach (var arc in candidates)
            {
                var nodes = arc.GetAllNodes(true);

                // Neighbouring nodes of every arc are compared in turn; an arc with fewer than two
                // nodes adds no segment.
                for (int i = 0; i < nodes.Count - 1; i++)
                {
                    var nearestResult = GeometryEngine.NearestCoordinate(new Polyline(new List<MapPoint>() { nodes[i].Location, nodes[i + 1].Location }), location);

                    // Distances are planar in coordinate units, and across all arcs the first
                    // segment with the smallest distance wins, setting the arc, the nodes and the
                    // point together.
                    if (nearestResult != null && nearestResult.Distance < nearestDistance)
                    {
                        nearestArc = arc;
                        nearestCoord = new MapPoint(nearestResult.Coordinate.X, nearestResult.Coordinate.Y);
                        nearestDistance = nearestResult.Distance;
                        nearestFrom = nodes[i];
                        nearestTo = nodes[i + 1];
                    }
                }
            }

            return ((nearestFrom, nearestTo), nearestCoord);
        }

        /// <summary>
        /// Prüft, ob geometry1 vollständig geometry2 enthält!
        /// </summary>
        public static bool Contains(Geometry geometry1, Geometry geometry2)
        {
            return GeometryEngine.Contains(geometry1, geometry2);
        }

        /// <summary>
        /// Prüft, ob sich geometry1 und geometry2 schneidet!
        /// </summary>
        public static bool Intersects(Geometry geometry1, Geometry geometry2)
        {
            return GeometryEngine.Intersects(geometry1, geometry2);
        }

        /// <summary>
        /// Prüft, ob sich die übergebene Extend im Sichtbereich befindet
        /// </summary>
        public static bool IsInView(this Esri.ArcGISRuntime.Geometry.Envelope visibleArea, Esri.ArcGISRuntime.Geometry.Envelope extent, bool allVisible = true)
        {
            if (visibleArea == null)
                return false;
            else if (extent.IsEmpty)
                return true;
            else
            {
                if (allVisible)
                    return extent.XMin > visibleArea.XMin && extent.XMax < visibleArea.XMax && extent.YMin > visibleArea.YMin && extent.YMax < visibleArea.YMax;
                else
                    return ArcGisHelper.Intersects(visibleArea, extent);
            }
        }

        /// <summary>
        /// Berechnet die geodätische Entfernung in m vom Start- zum Zielpunkt
        /// </summary>
        public static double Distance(MapPoint mapPoint1, MapPoint mapPoint2)
        {
            // Geodetic distance in meters; the angular unit only governs the unused azimuths.
            return GeometryEngine.DistanceGeodetic(mapPoint1, mapPoint2, LinearUnits.Meters, AngularUnits.Grads, GeodeticCurveType.GreatElliptic).Distance;
        }

        /// <summary>
        /// Berechne Koordinate basierend auf der Distanz in m und der Richtung in untersch. Bezugssystemen.
        /// </summary>
        public static MapPoint MoveGeodetic(this MapPoint location, double distance, double degree)
        {
            // A zero distance hands back the same instance rather than a new point.
            if (distance == 0)
                return location;

            // degree is an azimuth in degrees, clockwise from north; the single point is wrapped
            // in a list for the engine and taken back out.
            return new MapPoint(GeometryEngine.MoveGeodetic(new List<MapPoint>() { location }, distance, LinearUnits.Meters, degree, AngularUnits.Degrees, GeodeticCurveType.GreatElliptic)[0]);
        }

        /// <summary>
        /// Berechnet Koordinate basierend auf x und y Entfernung in m
        /// </summary>
        public static MapPoint Move(MapPoint location, double distanceX, double distanceY)
        {
            // Meters become degrees of latitude through the earth radius; the latitude offset is
            // applied first.
            double y = location.Y + (distanceY / Zalnetec.Library.Constants.EARTH_RADIUS) * 180 / Math.PI;
            // The longitude offset is divided by the cosine of the new latitude, so the same
            // meters span more degrees away from the equator and grow without bound near the
            // poles.
            double x = location.X + (distanceX / (Zalnetec.Library.Constants.EARTH_RADIUS * Math.Cos(y * Math.PI / 180))) * 180 / Math.PI;

            return new MapPoint(x, y);
        }

        /// <summary>
        /// Erzeugt einen Kreisausschnitt
        /// </summary>
        public static (Geometry, Geometry) CreateCircleSegment(MapPoint center, double diameter, double startAngle = 0, double centralAngle = 2 * Math.PI)
        {
            // The meter value is turned into degrees, since the arc is built in Wgs84.
            var angleDiameter = ArcGisHelper.MetersToAngle(diameter);
            // It is passed as the semi-major axis with an axis ratio of 1, so the arc is circular;
            // the start and central angles are in radians, with the default covering the full
            // circle.
            var ellipseSeg = new EllipticArcSegment(center, 0, angleDiameter, 1, startAngle, centralAngle, SpatialReferences.Wgs84);

            // The first polygon is a coarse wedge joining center, arc start and arc end; the
            // second follows the arc itself.
            var pointBasedPolygon = new Polygon(new List<MapPoint>() { new MapPoint(ellipseSeg.CenterPoint), new MapPoint(ellipseSeg.StartPoint), new MapPoint(ellipseSeg.EndPoint) });
            var segmentBasedPolygon = new Polygon(new List<Segment>() { ellipseSeg });

            return (pointBasedPolygon, segmentBasedPolygon);
        }

        /// <summary>
        /// Erstellt ein Kreis Polygon abhängig von Center und Durchmesser (m)
        /// </summary>
		public static Geometry CreateCircle(this MapPoint center, double diameter)
        {
            var angleDiameter = ArcGisHelper.MetersToAngle(diameter);
            // Same circular arc as CreateCircleSegment with the full angle from 0 to 2π.
            return new Polygon(new List<Segment>() { new EllipticArcSegment(center, 0, angleDiameter, 1, 0, 2 * Math.PI, SpatialReferences.Wgs84) });
        }

        /// <summary>
        /// Erstellt ein Viereck
        /// </summary>
		public static Geometry CreateSquare(MapPoint center, double size, int rotation = 0)
        {
            // size is the geodetic distance from center to each corner in meters, so a size of 10
            // gives sides of about 14.1 meters; rotation turns the corners clockwise in degrees.
            var square = new Polygon(new List<MapPoint>() {
                MoveGeodetic(center, size, 45 + rotation),
                MoveGeodetic(center, size, 135 + rotation),
                MoveGeodetic(center, size, -135 + rotation ),
                MoveGeodetic(center, size, -45 + rotation) });

            return square;
        }

        /// <summary>
        /// Bildet ein Dreieck
        /// </summary>
		public static Geometry CreateTriangle(MapPoint center, double size, bool upsideDown = false)
        {
            // size is the distance from center to each vertex in meters, with vertices 120 degrees
            // apart.
            var top = MoveGeodetic(center, size, 0);
            var right = MoveGeodetic(center, size, 120);
            var left = MoveGeodetic(center, size, -120);

            if (upsideDown)
            {
                // The flipped triangle replaces all three vertices, pointing south with the base
                // above.
                top = MoveGeodetic(center, size, 180);
                right = MoveGeodetic(center, size, 60);
                left = MoveGeodetic(center, size, -60);
            }

            return new Polygon(new List<MapPoint>() { top, right, left });
        }

        /// <summary>
        /// Erzeugt ein Kreuz
        /// </summary>
		public static Geometry CreateCross(MapPoint center, double size)
        {
            // The path returns to the center between arms, so one polyline draws all four diagonal
            // arms.
            return new Polyline(new List<MapPoint>() {
                center,
                MoveGeodetic(center, size, 45),
                center,
                MoveGeodetic(center, size, 135),
                center,
                MoveGeodetic(center, size, -45),
                center,
                MoveGeodetic(center, size, -135),
                center
            });
        }

        /// <summary>
        /// Vereinigt beide angegebenen Geometrien miteinander. ist eine Geometrie null, wird die andere zurückgegeben. 
        /// </summary>
        public static Geometry Union(Geometry geometry1, Geometry geometry2)
        {
            // Null inputs are handled here because GeometryEngine.Union is only called with two
            // geometries.
            if (geometry1 == null && geometry2 == null)
                return null;

            if (geometry1 == null)
                return geometry2;

            if (geometry2 == null)
                return geometry1;

            return GeometryEngine.Union(geometry1, geometry2);
        }

        /// <summary>
        /// Vereinigt alle angegebenen Geometrien miteinander
        /// </summary>
		public static Geometry Union(IList<Geometry> geometries)
        {
            if (geometries is null || !geometries.Any())
            {
                return null;
            }

            // A list with one element returns that element itself.
            Geometry result = geometries.First();

            for (int i = 1; i < geometries.Count; i++)
            {
                // The geometries are merged pairwise from left to right; a null first element, or
                // a null result from an earlier step, raises an exception naming the iteration.
                result = GeometryEngine.Union(result ?? throw new InvalidOperationException($"Die Geometry darf nicht NULL sein (Iteration {i})"), geometries[i]);
            }

            return result;
        }

        /// <summary>
        /// Erstellt ein RuntimeImage aus den eingebetteten Dateien
        /// </summary>
		public static RuntimeImage GetImageFromResources(string name)
        {
            var memoryStream = new System.IO.MemoryStream();
            // name must be the full manifest resource name; when no such resource exists the copy
            // is skipped and the image is built from an empty byte array.
            typeof(ArcGisHelper).Assembly.GetManifestResourceStream(name)?.CopyTo(memoryStream);

            return new RuntimeImage(memoryStream.ToArray());
        }
        #endregion

        public static MapPoint Interpolate(MapPoint first, MapPoint second, double interpolation)
        {
            // The geodesic distance and the azimuth from first toward second are taken in one
            // call.
            var dist = GeometryEngine.DistanceGeodetic(first, second, LinearUnits.Meters, AngularUnits.Degrees, GeodeticCurveType.Geodesic);

            // The point moves along the starting azimuth by the given fraction, so 0.5 gives the
            // midpoint and 0 returns first itself; values outside 0 to 1 extend past either end on
            // the same bearing.
            return ArcGisHelper.MoveGeodetic(first, dist.Distance * interpolation, dist.Azimuth1);
        }
    }
}
