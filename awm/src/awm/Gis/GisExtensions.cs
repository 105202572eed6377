using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using zalnetec.awm.Transport;
using zalnetec.awm.Syralor;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;
using zalnetec.awm.Transport.RoadNetworks;

namespace zalnetec.awm.Gis
{
    public static class GisExtensions
    {
        public static List<LatLon> GetCoordinates<T>(this IEnumerable<T> list) where T : PointObject
        {
            List<LatLon> coordinates = new List<LatLon>();
            foreach (T p in list)
            {
                coordinates.Add(p.Position);
            }

            return coordinates;
        }

        /// <summary>
        /// Skips null entries and positions that fail IsReallyValid, such as those with a zero
        /// coordinate.
        /// </summary>
        public static BoundingBox GetBoundingBox<T>(this IEnumerable<T> list) where T : PointObject
        {
            List<LatLon> coordinates = new List<LatLon>();
            foreach (T p in list)
            {
                if (p != null && p.Position.IsReallyValid())
                {
                    coordinates.Add(p.Position);
                }
            }
            return new BoundingBox(coordinates.ToArray());
        }

        public static BoundingBox GetUnifiedBoundingBox<T>(this IEnumerable<T> list) where T : GisObject
        {
            BoundingBox result = new BoundingBox();
            foreach (T myObject in list)
            {
                var boundingBox = myObject.GetBoundingBox();
                // Invalid boxes are skipped, so an empty input returns the default BoundingBox.
                if (boundingBox.IsValid)
                {
                    result.Add(boundingBox);
                }
            }
            return result;
        }

        /// <summary>
        /// With &lt;= the last of several equally close candidates wins; an empty sequence returns
        /// LatLon.Empty.
        /// </summary>
        public static LatLon GetNearest(this LatLon position, IEnumerable<LatLon> candidates)
        {
            double shortestLength = double.MaxValue;
            LatLon candidate = LatLon.Empty;

            foreach (LatLon candidatePoint in candidates)
            {
                double length = candidatePoint.QuickDistanceTo(position, DistanceUnit.Meters);
                if (length <= shortestLength)
                {
                    shortestLength = length;
                    candidate = candidatePoint;
                }
            }
            return candidate;
        }

        public static T GetNearestPoint<T>(this LatLon position, IEnumerable<T> candidates, double radius) where T : PointObject
        {
            double dummy = 0;
            return GetNearestPoint<T>(position, candidates, radius, out dummy);
        }

        /// <summary>
        /// The method returns every candidate at the minimum distance inside radius; if none is
        /// closer than radius, the list is empty.
        /// </summary>
        public static List<T> GetNearestPoints<T>(this LatLon position, IEnumerable<T> candidates, double radius, out double minDistance) where T : PointObject
        {
            minDistance = double.MaxValue;
            List<T> nearest = new List<T>();
            foreach (T candidate in candidates)
            {
                double distance = candidate.Position.QuickDistanceTo(position, DistanceUnit.Meters);
                if (distance < radius && distance < minDistance)
                {
                    minDistance = distance;
                    nearest = new List<T>() { candidate };
                }
                else if (distance == minDistance)
                {
                    nearest.Add(candidate);
                }
            }
            return nearest;
        }

        public static T GetNearestPoint<T>(this LatLon position, IEnumerable<T> candidates, double radius, out double minDistance) where T : PointObject
        {
            minDistance = double.MaxValue;
            return GetNearestPoints<T>(position, candidates, radius, out minDistance).FirstOrDefault();
        }

        /// <summary>
        /// Returns the line whose nearest segment is within radius metres, and null if none is. A
        /// boundingBox, when given, first filters out lines that do not intersect it.
        /// </summary>
        public static T GetNearestLine<T>(this LatLon position, IEnumerable<T> candidates, double radius, BoundingBox boundingBox = null, bool parallel = true) where T : LineObject
        {
            T res;
            double interpolationConstant;
            // Starting at radius + 1 lets distances of up to radius + 1 be accepted, because the
            // test is <=.
            double shortest = radius + 1;
            res = null;
            object lockObject = new object();

            if (parallel)
            {
                var sw = Stopwatch.StartNew();
                interpolationConstant = 0;
                // The lock keeps shortest and res consistent across threads. With equal distances,
                // the line that wins depends on the order the threads run in.
                Parallel.ForEach(candidates, (item =>
                {
                    if (boundingBox != null && !item.GetBoundingBox().Intersects(boundingBox))
                    {
                        return; // continue iteration;
                    }
                    var coordinates = item.GetCoordinates();
                    for (int index = 0; index < coordinates.Count - 1; index++)
                    {
                        // interpolationConstant is written by several threads at once and is never
                        // read.
                        var distance = position.QuickDistanceFromPointToLine(coordinates[index], coordinates[index + 1], DistanceUnit.Meters, out interpolationConstant);
                        lock (lockObject)
                        {
                            if (distance <= shortest)
                            {
                                shortest = distance;
                                res = item;
                            }
                        }
                    }
                }));
                sw.Stop();
            }
            else
            {
                var sw = Stopwatch.StartNew();
                double interpolationConstant2 = 0;
                foreach (T item in candidates)
                {
                    if (boundingBox == null || item.GetBoundingBox().Intersects(boundingBox))
                    {
                        var coordinates = item.GetCoordinates();
                        for (int index = 0; index < coordinates.Count - 1; index++)
                        {
                            var distance = position.QuickDistanceFromPointToLine(coordinates[index], coordinates[index + 1], DistanceUnit.Meters, out interpolationConstant2);
                            lock (lockObject)
                            {
                                if (distance <= shortest)
                                {
                                    shortest = distance;
                                    res = item;
                                }
                            }
                        }
                    }
                }
                sw.Stop();
            }

            return res;
        }

        /// <summary>
        /// Returns the candidate farthest from location, with the last one winning a tie, or null
        /// if the collection is empty. ElementAt may make this quadratic on collections that are
        /// not lists.
        /// </summary>
        public static T GetFarest<T>(this LatLon location, IReadOnlyCollection<T> candidates) where T : PointObject
        {
            T currentBest;
            currentBest = null;
            double maxdist = double.MinValue;
            double dist = 0;
            for (int outerIdx = 0; outerIdx < candidates.Count; outerIdx++)
            {
                dist = location.QuickDistanceTo(candidates.ElementAt(outerIdx).Position);
                if (dist >= maxdist)
                {
                    currentBest = candidates.ElementAt(outerIdx);
                    maxdist = dist;
                }
            }
            return currentBest;
        }

        public static Arc GetNearestArc(this LatLon location, IReadOnlyCollection<Arc> candidates, bool ignoreIntersections, double maxdistance)
        {
            Node dummy = null;
            return location.GetNearestArc(candidates, ignoreIntersections, maxdistance, out dummy);
        }

        public static IReadOnlyCollection<T> GetPointNeighbours<T>(this LatLon position, IReadOnlyCollection<T> candidates, double maxdistance) where T : PointObject
        {
            var ret = new List<T>();
            foreach (var candidatePoint in candidates)
            {
                double length = candidatePoint.Position.QuickDistanceTo(position, DistanceUnit.Meters);
                if (length <= maxdistance)
                {
                    ret.Add(candidatePoint);
                }
            }
            return ret;
        }

        /// <summary>
        /// A line counts as a neighbour if any of its vertices is within maxdistance; only vertices
        /// are tested, not the segments between them.
        /// </summary>
        public static IReadOnlyCollection<T> GetLineNeighbours<T>(this LatLon position, IEnumerable<T> candidates, double maxdistance) where T : LineObject
        {
            var ret = new List<T>();
            foreach (var candidateLine in candidates)
            {
                foreach (var candidatePoint in candidateLine.GetCoordinates())
                {
                    double length = position.QuickDistanceTo(candidatePoint, DistanceUnit.Meters);
                    if (length <= maxdistance)
                    {
                        ret.Add(candidateLine);
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Findet alle Nachbarpunkte <paramref name="anchor"/> innerhalb der Entfernung 
        /// <paramref name="maxdistance"/> und gibt die Ergebnisse nach Reihenfolge der Entfernung zum <paramref name="anchor"/>, und der 
        /// Richtung innerhalb der <paramref name="sequence"/> geordnet zurück. Hierbei werden jedoch nur 
        /// Punkte gefunden die bis zu einem Punkt der "gerissen" ist also darüber Hinaus weniger
        /// mit dem <paramref name="anchor"/> zusammenhängt. Diese Liste wird in der Regel zuvor aus dem selben
        /// <paramref name="sequence"/> abgeleitet.
        /// </summary>
        /// <typeparam name="T">Typ der Basisinstanzen welche vom Typ <see cref="PointObject"/> abgeleitet sein müssen</typeparam>
        /// <param name="anchor"></param>
        /// <param name="sequence">Liste welche nach Nachbarn durchsucht werden soll. Die Methode wird einen Fehler werfen wenn diese Liste den <paramref name="anchor"/> nicht enthält</param>
        /// <param name="maxdistance"></param>
        /// <returns>Eine Liste mit allen verbundenen Instanzen die in der Reichweite <paramref name="maxdistance"/> liegen</returns>
        public static List<T> GetNeighboursInRangeInLine<T>(this T anchor, IList<T> sequence, double maxdistance, bool neighboursInFuture = true, bool neighboursInPast = true) where T : PointObject
        {
            var neighbours = new List<T>();
            if (sequence != null && anchor != null && maxdistance >= 0)
            {
                var i = sequence.IndexOf(anchor);
                if (i >= 0)
                {
                    var j = i;
                    if (neighboursInPast)
                    {
                        while (j >= 0 && anchor.Position.QuickDistanceTo(sequence[j].Position) <= maxdistance)
                        {
                            neighbours.Insert(0, sequence[j]);
                            j--;
                        }
                        // The forward walk starts after the anchor so the anchor is not added
                        // twice; when past neighbours are skipped, the forward walk adds the
                        // anchor itself.
                        j = i + 1;
                    }
                    else
                    {
                        j = i;
                    }
                    // nun in der anderen Richtung
                    if (neighboursInFuture)
                    {
                        while (j < sequence.Count && anchor.Position.QuickDistanceTo(sequence[j].Position) <= maxdistance)
                        {
                            neighbours.Add(sequence[j]);
                            j++;
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("Der Ausgangspunkt für eine Inline-Nachbarschaftssuche war nicht in der Sequenzliste enthalten");
                }
            }
            return neighbours;
        }
        /// <summary>
        /// Sucht die Liste der <paramref name="candidates"/> nach Sequenzen von Punkten ab der Startposition
        /// <paramref name="position"/> in einem Radius von <paramref name="searchRadius"/> ab bis Punkte nicht
        /// mehr in einem Radius von <paramref name="rangeRadius"/> liegen. Da sich ein Punkt jedoch immer
        /// mit der größten Wahrscheinlichkeit in der Liste der Sequenz vorwärts oder in ihrer Ableitung
        /// rückwärts anschließt kann es somit auch Sequenzen z.b. in Form eines T geben (im Winkel beliebig allerdings)
        /// </summary>
        /// <typeparam name="T">Typ der zu prüfenden Instanzen</typeparam>
        /// <param name="position">Startposition von welcher aus die Suche startet</param>
        /// <param name="candidates">Kandidatenliste, die Punkte müssen derzeit in der Ableitung <see cref="PointObject"/></param>
        /// <param name="searchRadius">Suchradien in Metern in dem der erste Punkt gefunden werden soll</param>
        /// <param name="rangeRadius">Radius in Metern innerhalb dessen jeder Punkt einen Nachbarn haben soll</param>
        /// <returns>Liste von Liste der Sequenzen welche der Kriterien entsprechen.</returns>
        public static List<IEnumerable<T>> GetSequencesInRange<T>(this LatLon position, IList<T> candidates, double searchRadius, double rangeRadius) where T : PointObject
        {
            // Works on a copy, so the caller's list is not changed.
            IList<T> toSearch = new List<T>(candidates);
            var ret = new List<IEnumerable<T>>();
            var nearest = position.GetNearestPoint<T>(toSearch, searchRadius);
            // solange in toSearch noch Elemente bleiben die in Reichweite
            while (nearest != null)
            {
                var sequence = nearest.GetNeighboursInRangeInLine<T>(toSearch, rangeRadius);
                // Each found run is removed before the next search, which guarantees progress
                // because the nearest point is always in its own run. This ends when nothing is
                // left within searchRadius.
                toSearch.RemoveRange(sequence);
                ret.Add(sequence);
                nearest = position.GetNearestPoint<T>(toSearch, searchRadius);
            }
            return ret;
        }

        public static double Length<T>(this IEnumerable<T> list) where T : LineObject
        {
            double length = 0;
            foreach (T line in list)
            {
                length += line.GetLength(DistanceUnit.Meters);
            }
            return length;
        }

        /// <summary>
        /// Returns the distance of a inner linestrip in the given unit
        /// </summary>
        public static double Distance<T>(this IList<T> list, DistanceUnit unit = DistanceUnit.Meters, bool considerAltitude = false) where T : PointObject
        {
            var distance = 0.0;
            // A non-short-circuit & evaluates the Any scan even when considerAltitude is false.
            if (list.Any(n => n.Altitude == null) & considerAltitude)
            {
                throw new Exception("Die Distanz unter Berücksichtigung der Höhendaten konnte nicht berechnet werden, da mindestens eine Höhe nicht gesetzt ist.");
            }

            for (int i = 0; i < list.Count - 1; i++)
            {
                var distance2d = list[i].Position.QuickDistanceTo(list[i + 1].Position, unit);
                if (considerAltitude)
                {
                    // Altitudes are taken to be in metres and are converted to the requested unit
                    // before being combined with the flat distance.
                    var heightDifference = Math.Abs((double)list[i].Altitude - (double)list[i + 1].Altitude);  // in Metern
                    heightDifference = heightDifference.ConvertUnits(DistanceUnit.Meters, unit);
                    distance2d = Math.Sqrt(
                        Math.Pow(distance2d, 2) +
                        Math.Pow(heightDifference, 2));
                }
                distance += distance2d;
            }
            return distance;
        }
    }
}
