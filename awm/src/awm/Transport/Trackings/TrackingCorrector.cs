using Zalnetec.Library;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Data;

namespace zalnetec.awm.Transport.Trackings
{
    public static class TrackingCorrector
    {

        /// <summary>
        /// Groups waypoints by the nearest arc within maxDistanceWaypointToNode; waypoints with no
        /// arc in range are left out.
        /// </summary>
        public static void CorrectTracking(RoadNetwork graph, Tracking tracking, double maxDistanceWaypointToNode)
        {
            IDictionary<Arc, IList<TrackingWaypoint>> arcsWaypoints = new Dictionary<Arc, IList<TrackingWaypoint>>();

            foreach (TrackingWaypoint t in tracking)
            {
                // graph.ToList() is rebuilt for every waypoint, so cost grows with waypoints times
                // arcs.
                Arc arc = t.Position.GetNearestArc(graph.ToList(), maxDistanceWaypointToNode);
                if (arc != null)
                {
                    //Determine the all arcs in range and store them with their corresponding waypoint in a Dictionary
                    if (!arcsWaypoints.ContainsKey(arc))
                    {
                        arcsWaypoints.Add(arc, new List<TrackingWaypoint>());
                    }
                    arcsWaypoints[arc].Add(t);
                }
            }

            //Proove that the reverse arcs also exists
            foreach (KeyValuePair<Arc, IList<TrackingWaypoint>> pair in arcsWaypoints)
            {
                if (pair.Key.Reverse != null)
                {
                    arcsWaypoints.ContainsKey(pair.Key.Reverse);
                }
            }
        }
        /// <summary>
        /// Walks the track once, deleting points in place; i only advances when nothing was
        /// removed, so the point after a removal is rechecked.
        /// </summary>
        public static void CorrectOutlier(Tracking tracking, double maxSpeed)
        {
            try
            {
                int i = 1;
                // Stops two short of the end because the speed branch looks ahead to tracking[i +
                // 2].
                while (i < tracking.Count - 2)
                {
                    TrackingWaypoint prevPoint = tracking.ElementAt(i);
                    TrackingWaypoint currPoint = tracking.ElementAt(i + 1);

                    //cleans the track from unwanted points
                    if (prevPoint.Position.Equals(currPoint.Position) || prevPoint.Time.Equals(currPoint.Time))
                    {
                        tracking.RemoveAt(i + 1);
                    }
                    else if (TrackingWaypoint.GetSpeed(prevPoint, currPoint) > maxSpeed)
                    {
                        // Of the two points around a speed jump, drop the later one if skipping it
                        // brings the next point closer, otherwise drop the earlier one.
                        if (
                            prevPoint.Position.QuickDistanceTo(tracking[i + 2].Position, DistanceUnit.CENTIMETERS) <
                            prevPoint.Position.QuickDistanceTo(currPoint.Position, DistanceUnit.CENTIMETERS))
                        {
                            tracking.RemoveAt(i + 1);
                        }
                        else
                        {
                            tracking.RemoveAt(i);
                        }
                    }
                    else if (
                        (TrackingWaypoint.GetSpeed(prevPoint, currPoint)
                        *
                        MathUtil.HeadingDiff(
                            MathUtil.GetHeading(prevPoint.Position, currPoint.Position),
                            MathUtil.GetHeading(tracking[i - 1].Position, prevPoint.Position)))
                        > 800
                        )
                    {
                        tracking.RemoveAt(i);
                    }
                    else
                    {
                        // Outlier PositionStop filtering:
                        // all outliers that indicate a position stop are filtered based on 
                        // time threshold and convex hull algorithm
                        //alle Ausreißer, die auf einen Standortstopp hindeuten, werden anhand der Zeitschwelle
                        //und des Konvexen Hüllen Algorithmus ausgefiltert
                        if (currPoint.Time.Subtract(prevPoint.Time).TotalSeconds > 10
                            && prevPoint.Position.QuickDistanceTo(currPoint.Position, DistanceUnit.CENTIMETERS) < 50)
                        {
                            // check all coordinates after the position stop if their headingdifference is to high
                            for (int j = i + 1; j < tracking.Count; )
                            {
                                // After a stop, following points that turn more than 60 degrees
                                // from the approach heading are deleted until one fits.
                                if (!(MathUtil.HeadingDiff(
                                    MathUtil.GetHeading(tracking[i - 1].Position, prevPoint.Position),
                                    MathUtil.GetHeading(prevPoint.Position, tracking[j].Position)
                                ) > 60))
                                {
                                    break;
                                }
                                else
                                {
                                    // RemoveAt shifts the list, so j then points at the element
                                    // after the one just removed, which is checked next.
                                    tracking.RemoveAt(j);
                                }
                            }
                            i = i + 1;
                        }
                        else
                        {
                            // Speed is only stored on points that passed every filter.
                            tracking[i].Speed = TrackingWaypoint.GetSpeed(tracking[i], tracking[i + 1]);
                            i = i + 1;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Entfernt doppelt aufgezeichnete Punktwolken am Anfang und am Ende des Trackings.
        /// </summary>
        public static void DeletePointCloud(Tracking tracking, int outlineTime, int outlinePointCount, int outlineRadius)
        {
            #region Constants
            //Größe des Fensters am Anfang bzw. Ende des Trackings
            const int intervalme = 40;
            // The border band lies between radius/4 and radius/2.5; with radius 1000 cm that is
            // 250 to 400 cm.
            const float minfaktor = 2.5F;
            const float maxfaktor = 4F;
            #endregion

            int count = 0;
            int sindex = -1;
            int eindex = -1;
            int vorletzter = 0;

            // Mean of the first 41 points (index 0 to 40) serves as the start cloud centre.
            LatLon startPosition = CalcCenter(tracking, 0, intervalme);

            //--------------- 1. Wegpunkte am Anfang löschen ---------------
            int i;
            // Scans from the start until the first non-WEGPUNKT point or until more than
            // outlinePointCount consecutive points leave the radius with at least outlineTime
            // minutes since the last border point.
            for (i = 0; i < tracking.Count - 1; i++)
            {
                if (tracking[i].Type != PointBaseType.WEGPUNKT)
                {
                    sindex = i - 1;
                    break;
                }

                //Entfernung von Mittelpunkt zu Wegpunkt
                double distance = startPosition.QuickDistanceTo(tracking[i].Position, DistanceUnit.CENTIMETERS);

                //Punkt außerhalb des Bereichs?
                if (distance > outlineRadius)
                {
                    count++;
                    if (count > outlinePointCount)
                    {
                        //prüfen ob Punkt zeitlich weit genug von den
                        //anderen entfernt ist
                        TimeSpan ts = tracking[i].Time.TimeOfDay.Subtract(tracking[vorletzter].Time.TimeOfDay);

                        if (ts.TotalMinutes >= outlineTime)
                        {
                            sindex = vorletzter;
                            break;
                        }
                    }
                }
                else if (distance > outlineRadius / maxfaktor && distance < outlineRadius / minfaktor)
                {
                    //Position des Punktes im Grenzbereich merken
                    vorletzter = i;
                }
                else
                {
                    count = 0;
                }
            }

            //--------------- 2. Wegpunkte am Ende löschen ---------------
            LatLon endPosition = CalcCenter(tracking, Math.Max(0, tracking.Count - intervalme - 1), tracking.Count - 1);

            count = 0;
            // vorletzter is reset so no border point from the first scan is used here.
            vorletzter = 0;
            for (i = tracking.Count - 1; i > 0; i--)
            {
                if (tracking[i].Type != PointBaseType.WEGPUNKT)
                {
                    eindex = i - 1;
                    break;
                }


                double distance = endPosition.QuickDistanceTo(tracking[i].Position, DistanceUnit.CENTIMETERS);

                if (distance > outlineRadius)
                {
                    count++;

                    if (count > outlinePointCount)
                    {
                        TimeSpan ts = tracking[i].Time.TimeOfDay.Subtract(tracking[vorletzter].Time.TimeOfDay);

                        // Walking backwards the span is negative, hence the comparison with
                        // -outlineTime.
                        if (ts.TotalMinutes <= -outlineTime)
                        {
                            eindex = vorletzter;
                            break;
                        }
                    }
                }
                else if (distance > outlineRadius / maxfaktor && distance < outlineRadius / minfaktor)
                {
                    vorletzter = i;
                }
                else
                {
                    count = 0;
                }
            }

            //--------------- Wegpunkte entsprechend der ermittelten Grenzen löschen ---------------

            //Wegpunkte am Ende löschen
            if (eindex > 0)
            {
                //von Ende her die ersten eindex Wegpunkte entfernen
                for (i = tracking.Count - 1; i > eindex; i--)
                    tracking.RemoveAt(i);

                //letzten Wegpunkt erstellen
                TrackingWaypoint lastpoint = new TrackingWaypoint();
                lastpoint = new TrackingWaypoint();

                lastpoint.Time = tracking.Last().Time.AddSeconds(5);

                // The synthetic end point sits midway between the start and end cloud centres.
                lastpoint.Position = CalcCenter(startPosition, endPosition);

                lastpoint.Name = "End";
                lastpoint.Type = PointBaseType.WEGPUNKT;
                tracking.Add(lastpoint);
            }

            //Wegpunkte am Anfang löschen
            if (sindex > 0)
            {
                //vom Anfang her die ersten sindex wegpunkte entfernen
                for (i = sindex - 1; i >= 0; i--)
                    tracking.RemoveAt(i);

                TrackingWaypoint firstpoint = new TrackingWaypoint();
                firstpoint.Time = tracking[0].Time.AddSeconds(-5);
                // TimeOfDay.Add returns a new value that is discarded, so this line changes
                // nothing.
                firstpoint.Time.TimeOfDay.Add(new TimeSpan(0, 0, 10));

                firstpoint.Position = CalcCenter(startPosition, endPosition);

                firstpoint.Name = "Start";
                firstpoint.Type = PointBaseType.WEGPUNKT;
                tracking.Insert(0, firstpoint);
            }
        }

        /// <summary>
        /// Berechnet den Mittelpunkt der Punkte im angegebenen Bereich.
        /// </summary>
        public static LatLon CalcCenter<T>(IList<T> points, int start, int end) where T : PointBase
        {
            double centerLat = points.ElementAt(start).Position.Lat;
            double centerLon = points.ElementAt(start).Position.Lon;

            // Stops at the list end but still divides by end - start + 1, so a short list pulls
            // the centre towards zero.
            for (int i = start + 1; i <= end && i < points.Count; i++)
            {
                var point = points.ElementAt(i).Position;

                centerLat = centerLat + point.Lat;
                centerLon = centerLon + point.Lon;
            }

            centerLat = centerLat / (end - start + 1);
            centerLon = centerLon / (end - start + 1);

            return new LatLon(centerLat, centerLon);
        }

        /// <summary>
        /// Berechnet den Mittelpunkt zwischen zwei Koordinaten.
        /// </summary>
        public static LatLon CalcCenter(LatLon wp1, LatLon wp2)
        {
            double centerLat = wp1.Lat + wp2.Lat;
            double centerLon = wp1.Lon + wp2.Lon;

            centerLat = centerLat / 2;
            centerLon = centerLon / 2;

            return new LatLon(centerLat, centerLon);
        }

        /// <summary>
        /// Berechnet die Varianz.
        /// </summary>
        private static double CalcVariance(IList<TrackingWaypoint> wp, int start, int end)
        {
            double average = 0;
            double variance = 0;

            //Mittelwert berechnen
            average = CalcAvg(wp, start, end);

            //Varianz berechnen nach der Formel: (Summe(Speed-Mittelwert)^2) / Dauer
            for (int i = start; i <= end; i++)
                variance = variance + (Math.Pow(wp.ElementAt(i).Speed - average, 2));

            variance = variance / (end - start + 1);

            return variance;
        }

        /// <summary>
        /// Berechnet den Mittelwert.
        /// </summary>
        private static double CalcAvg(IList<TrackingWaypoint> wp, int start, int end)
        {
            double average = 0;

            for (int i = start; i <= end; i++)
                average = average + wp.ElementAt(i).Speed;

            average = average / (end - start + 1);

            return average;
        }
    }
}
