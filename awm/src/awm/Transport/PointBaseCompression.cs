/*
 * Thins a sequence of points in place, using RemoveAt only, by distance, by time gap or by change
 * of heading. Each scan advances its index only when nothing was removed. After a deletion, the
 * remaining point is therefore compared again with its new neighbour, and runs of redundant points
 * collapse onto one kept point. The distance and heading passes spare points that carry a comment
 * or a meta tag other than UNKNOWN. The time pass checks only timestamps.
 */
using System.Collections.Generic;
using zalnetec.awm.Gis;
using System.Linq;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using System;
using System.Diagnostics;
using Zalnetec.Library.Logging;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport
{
    public class PointBaseCompression
    {
        /// <summary>
        /// Löscht "nahe" Trackingpunkte und gibt die Anzahl der gelöschten Punkte zurück
        /// </summary>
        /// <param name="types">PointBaseTypes, die gelöscht werden dürfen</param>
        /// <param name="minDistance">Grenzdistanz. Punkte, die sich höchstens diese Distanz voneinander entfernt befinden, werden gelöscht.</param>
        /// <returns></returns>
        public int DeleteNearNeighbours<T>(IPointBaseSequence<T> sequence, IList<PointBaseType> types, double minDistance) where T : PointBase
        {
            Stopwatch sw = Stopwatch.StartNew();
            int currentIndex = 0;
            int removedItemsCount = 0;

            // Scans adjacent pairs, so after a deletion the kept point meets its new neighbour.
            // With points at 0, 3, 6 and 20 m and minDistance 5, the point at 3 goes; 0 to 6 is
            // then 6 m, so 6 stays. The result is 0, 6, 20, and the method returns 1.
            while (currentIndex < sequence.Count - 1)
            {
                if (sequence[currentIndex].Position.QuickDistanceTo(sequence[currentIndex + 1].Position, DistanceUnit.METERS) <= minDistance)
                {
                    // The later point of the pair is tried first. It qualifies only when its type
                    // is in types, it has no comment and its type is WEGPUNKT, so points of other
                    // listed types are never removed.
                    if (types.Contains(sequence[currentIndex + 1].Type) &&
                        string.IsNullOrEmpty(sequence[currentIndex + 1].Comment) &&
                        sequence[currentIndex + 1].Type == PointBaseType.WEGPUNKT)
                    {
                        // Metapunkte nicht löschen
                        TrackingWaypoint trackingNextWaypoint = sequence[currentIndex + 1] as TrackingWaypoint;
                        // A meta-tagged waypoint ends the check for this pair, and the earlier
                        // point is not tried.
                        if (trackingNextWaypoint != null && trackingNextWaypoint.MetaTag != MetaTag.UNKNOWN)
                        {
                            currentIndex++;
                            continue;
                        }
                        sequence.RemoveAt(currentIndex + 1);
                        removedItemsCount++;
                    }
                    else if (types.Contains(sequence[currentIndex].Type) &&
                        string.IsNullOrEmpty(sequence[currentIndex].Comment) &&
                        sequence[currentIndex].Type == PointBaseType.WEGPUNKT)
                    {
                        // Metapunkte nicht löschen
                        TrackingWaypoint trackingCurrentWaypoint = sequence[currentIndex] as TrackingWaypoint;
                        if (trackingCurrentWaypoint != null && trackingCurrentWaypoint.MetaTag != MetaTag.UNKNOWN)
                        {
                            currentIndex++;
                            continue;
                        }
                        // The index is unchanged, so the former later point now sits at
                        // currentIndex and is compared with its own successor.
                        sequence.RemoveAt(currentIndex);
                        removedItemsCount++;
                    }
                    else
                    {
                        currentIndex++;
                    }
                }
                else
                {
                    currentIndex++;
                }
            }

            sw.Stop();

            this.GetLogger().InfoFormat("TrackingCompression/Compress took {0} ms", sw.ElapsedMilliseconds);
            this.GetLogger().InfoFormat("TrackingCompression/Compress removed {0} waypoints from '{1}' using minDistance = '{2}'", removedItemsCount, sequence, minDistance);
            return removedItemsCount;
        }

        /// <summary>
        /// Löscht "nahe" Trackingpunkte und gibt die Anzahl der gelöschten Punkte zurück
        /// </summary>
        /// <param name="type">PointBaseType, der gelöscht werden soll</param>
        /// <param name="minDistance">Grenzdistanz. Punkte, die sich höchstens diese Distanz voneinander entfernt befinden, werden gelöscht.</param>
        /// <returns></returns>
        public int DeleteNearNeighbours<T>(IPointBaseSequence<T> tracking, PointBaseType type, double minDistance) where T : PointBase
        {
            return DeleteNearNeighbours(tracking, new List<PointBaseType>() { type }, minDistance);
        }

        /// <summary>
        /// Keeps a point only when it is more than minTimeSpan after the last kept point. Type,
        /// comment and meta tag are not checked, and the first point always survives. For example,
        /// with 5 s and times 0, 3, 7, 12, 13, the kept points are 0, 7 and 13.
        /// </summary>
        public void DeleteByMinTimeSpan<T>(IPointBaseSequence<T> tracking, double minTimeSpanInSeconds) where T : TrackingWaypoint
        {
            TimeSpan minTimeSpan = TimeSpan.FromSeconds(minTimeSpanInSeconds);
            var currentIndex = 0;
            while (currentIndex < tracking.Count - 1)
            {
                // A gap exactly equal to the limit counts as too close: with 5 s, a point 5 s
                // after the kept one is removed.
                if (tracking[currentIndex + 1].Time - tracking[currentIndex].Time <= minTimeSpan)
                {
                    tracking.RemoveAt(currentIndex + 1);
                }
                else
                {
                    currentIndex++;
                }
            }
        }

        public void DeleteByHeadingDifference<T>(IPointBaseSequence<T> tracking, IReadOnlyCollection<PointBaseType> deletableTypes, double maxHeadingDifference, double minDistance = 100, double maxDistance = 1000) where T : PointBase
        {
            int index = 0;
            // Works on windows of three points and only ever removes the middle one. The first and
            // last points therefore always survive, and fewer than three points leave the sequence
            // unchanged.
            while (index < tracking.Count - 2)
            {
                if (!deletableTypes.Contains(tracking[index + 1].Type))
                {
                    index++;
                    continue;
                }

                var waypoint = tracking[index + 1] as TrackingWaypoint;
                if (waypoint != null && waypoint.MetaTag != MetaTag.UNKNOWN)
                {
                    index++;
                    continue;
                }

                if (!string.IsNullOrEmpty(tracking[index + 1].Comment))
                {
                    index++;
                    continue;
                }
                
                // Compares the heading into the middle point with the heading out of it.
                var heading1 = MathUtil.GetHeading(tracking[index].Position, tracking[index + 1].Position);
                var heading2 = MathUtil.GetHeading(tracking[index + 1].Position, tracking[index + 2].Position);

                if (Math.Abs(MathUtil.HeadingDiff(heading1, heading2)) <= maxHeadingDifference)
                {
                    var distance1 = tracking[index].Position.QuickDistanceTo(tracking[index + 1].Position, DistanceUnit.METERS);
                    var distance2 = tracking[index].Position.QuickDistanceTo(tracking[index + 2].Position, DistanceUnit.METERS);
                    var distance3 = tracking[index + 1].Position.QuickDistanceTo(tracking[index + 2].Position, DistanceUnit.METERS);

                    // The middle point goes only if one of its legs is at most minDistance and the
                    // distance from the first point to the third is at most maxDistance. For A, B
                    // 50 m on and C 300 m on in a straight line with the defaults, 50 ≤ 100 and
                    // 300 ≤ 1000, so B is removed.
                    if ((distance1 <= minDistance || distance3 <= minDistance) &&
                        distance2 <= maxDistance)
                    {
                        // The index is kept, so the next point becomes the new middle against the
                        // same first point.
                        tracking.RemoveAt(index + 1);
                    }
                    else
                    {
                        index++;
                    }
                }
                else
                {
                    index++;
                }
            }
        }
    }

}
