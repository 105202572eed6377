/*
 * Scans one tracking for collection stops that lie between a long approach and a long onward
 * drive, and records each one as an InefficientCollection. Execute runs the scan and then reports
 * the result through OnFinished, or passes any exception to OnAborted. The scan walks the
 * waypoints once. It keeps the segment up to the previous collection point as the approach and
 * builds the current segment as the connection, and at each collection point it measures both in
 * meters against InefficientCollectionDistance. Each hit also gets its share of the whole tour's
 * distance and duration, and the result list is cleared at the start of each scan.
 */
using Zalnetec.Library.Controllers;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Gis;

namespace zalnetec.awm.Analysis.Trackings
{
    public class TrackingPotentials : Verbose
    {
        #region Konstruktor

        public TrackingPotentials(Tracking t) : base(false)
        {
            Tracking = t;
            // The threshold is in meters, matching the meter distances it is compared with in
            // FindInefficientCollections.
            InefficientCollectionDistance = 1000;
            InefficientCollections = new List<InefficientCollection>();
        }
        #endregion

        #region Eigenschaften

        public Tracking Tracking { get; private set; }
        public double InefficientCollectionDistance { get; set; }
        public List<InefficientCollection> InefficientCollections { get; set; }

        #endregion

        #region Methoden

        public void Execute()
        {
            try
            {
                FindInefficientCollections();
                OnFinished("Potentialanalyse abgeschlossen");
            }
            catch (Exception e)
            {
                OnAborted(e);
            }
        }

        /// <summary>
        /// Sucht nach Sammelpunkten, zu denen sowohl die Anfahrt als auch die Weiterfahrt
        /// mindestens InefficientCollectionDistance Meter lang ist.
        /// </summary>
        private void FindInefficientCollections()
        {
            InefficientCollections.Clear();

            // The tour totals serve as denominators for the daily shares; the kilometer unit
            // matches the segment distances computed in CreateInefficientCollection.
            var tourDistance = Tracking.Distance(DistanceUnit.Kilometer);
            TimeSpan tourDuration = Tracking.GetDuration();

            var approachList = new List<TrackingWaypoint>();
            var connectionList = new List<TrackingWaypoint>();

            for (int i = 0; i < Tracking.Count; i++)
            {
                // The waypoint is added before the type check, so a collection point ends the
                // current connection. It is then added again as the first point of the next one,
                // which makes each collection point shared by two segments.
                connectionList.Add(Tracking[i]);

                if (PointBaseTypes.Collection.Contains(Tracking[i].Type))
                {

                    // The point judged here is connectionList.First(), the previous collection
                    // point (or the tracking's first waypoint). Its approach is approachList, and
                    // its onward drive is connectionList, which ends at the current point.
                    double approachDistance = approachList.Distance(DistanceUnit.Meter);
                    double connectionDistance = connectionList.Distance(DistanceUnit.Meter);
                    if (approachDistance >= InefficientCollectionDistance && connectionDistance >= InefficientCollectionDistance)
                    {
                        InefficientCollections.Add(CreateInefficientCollection(connectionList.First(), approachList, connectionList, tourDistance, tourDuration));
                    }
                    // The finished connection becomes the next approach, and a new list is created
                    // instead of clearing the old one, so lists already stored in earlier results
                    // stay unchanged.
                    approachList = connectionList;
                    connectionList = new List<TrackingWaypoint>();
                    connectionList.Add(Tracking[i]);
                }
            }

            // Last
            if (Tracking.Count > 0)
            {
                // After the loop, the last collection point is judged with the trailing segment up
                // to the tracking's end as its onward drive. Without any collection point,
                // connectionList holds the whole tracking.
                double approachDistance = approachList.Distance(DistanceUnit.Meter);
                double connectionDistance = connectionList.Distance(DistanceUnit.Meter);
                if (approachDistance >= InefficientCollectionDistance && connectionDistance >= InefficientCollectionDistance)
                {
                    InefficientCollections.Add(CreateInefficientCollection(connectionList.First(), approachList, connectionList, tourDistance, tourDuration));
                }
            }
        }

        private InefficientCollection CreateInefficientCollection(TrackingWaypoint waypoint, List<TrackingWaypoint> approach, List<TrackingWaypoint> connection, double totalDistance, TimeSpan totalDuration)
        {
            var collection = new InefficientCollection();

            collection.Approach = approach;
            collection.ApproachDistance = approach.Distance(DistanceUnit.Kilometer);
            // Durations are the time between the first and last waypoint of each segment.
            collection.ApproachDuration = approach.Last().Time - approach.First().Time;

            collection.Waypoint = waypoint;

            collection.Connection = connection;
            collection.ConnectionDistance = connection.Distance(DistanceUnit.Kilometer);
            collection.ConnectionDuration = connection.Last().Time - connection.First().Time;

            // The shares are fractions, not multiplied by 100; for example, a 1.2 km approach plus
            // a 0.8 km connection on a 40 km tour gives 0.05.
            collection.DailyPercentageDistance = (collection.ApproachDistance + collection.ConnectionDistance) / totalDistance;
            collection.DailyPercentageDuration = (collection.ApproachDuration.TotalSeconds + collection.ConnectionDuration.TotalSeconds) / totalDuration.TotalSeconds;

            return collection;
        }

        #endregion
    }
}
