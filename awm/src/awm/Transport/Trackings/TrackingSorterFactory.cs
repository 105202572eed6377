/*
 * Builds comparers that order trackings by name, tour name, recorded date, vehicle name or
 * first-waypoint time. Each public factory method wraps one private static comparison in a
 * TrackingSorter, which forwards Compare to the delegate it was given. Callers get a plain
 * Comparer<Tracking> that they can pass to List.Sort or LINQ ordering. In the name, tour, vehicle
 * and waypoint comparisons a missing value sorts first: a null name, tour or vehicle, or an empty
 * tracking, comes before any present value, and two missing values count as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.Trackings
{
    public class TrackingSorterFactory
    {
        /// <summary>
        /// Signature shared by the comparison methods below; like IComparer it returns a negative,
        /// zero or positive result.
        /// </summary>
        private delegate int CompareTo(Tracking x, Tracking y);
        private class TrackingSorter : Comparer<Tracking>
        {
            protected CompareTo Comparer { get; set; }

            public TrackingSorter(CompareTo comparer)
            {
                Comparer = comparer;
            }

            public override int Compare(Tracking x, Tracking y)
            {
                return Comparer(x, y);
            }
        }

        private static int CompareName(Tracking x, Tracking y)
        {
            // Null names sort before any name, so (null, "A") gives -1 and ("A", null) gives 1.
            // Present names are compared with string.CompareTo, which uses the current culture.
            if (x.Name == null && y.Name == null)
                return 0;
            if (x.Name == null)
                return -1;
            if (y.Name == null)
                return 1;
            return x.Name.CompareTo(y.Name);
        }

        private static int CompareTour(Tracking x, Tracking y)
        {
            if (x.Tour == null && y.Tour == null)
                return 0;
            if (x.Tour == null)
                return -1;
            if (y.Tour == null)
                return 1;

            // Once both tours exist, a null tour name is handled the same way, so an unnamed tour
            // sorts before a named one and ties with another unnamed tour.
            if (x.Tour.Name == null && y.Tour.Name == null)
                return 0;
            if (x.Tour.Name == null)
                return -1;
            if (y.Tour.Name == null)
                return 1;

            return x.Tour.Name.CompareTo(y.Tour.Name);
        }

        private static int CompareRecordedDate(Tracking x, Tracking y)
        {
            // Leaves the whole ordering to the CompareTo of the Recorded values.
            return x.Recorded.CompareTo(y.Recorded);
        }

        private static int CompareVehicle(Tracking x, Tracking y)
        {
            if (x.Vehicle == null && y.Vehicle == null)
                return 0;
            if (x.Vehicle == null)
                return -1;
            if (y.Vehicle == null)
                return 1;

            if (x.Vehicle.Name == null && y.Vehicle.Name == null)
                return 0;
            if (x.Vehicle.Name == null)
                return -1;
            if (y.Vehicle.Name == null)
                return 1;

            return x.Vehicle.Name.CompareTo(y.Vehicle.Name);
        }

        private static int CompareWaypoints(Tracking x, Tracking y)
        {
            // A tracking with no waypoints sorts before any non-empty one. Otherwise only the Time
            // of the waypoint at index 0 of each tracking decides the order.
            if (x.Count <= 0 && y.Count <= 0)
                return 0;
            if (x.Count <= 0)
                return -1;
            if (y.Count <= 0)
                return 1;

            return x[0].Time.CompareTo(y[0].Time);
        }

        public static Comparer<Tracking> CreateNameTrackingSorter()
        {
            return new TrackingSorter(CompareName);
        }

        public static Comparer<Tracking> CreateTourTrackingSorter()
        {
            return new TrackingSorter(CompareTour);
        }

        public static Comparer<Tracking> CreateRecordedDateTrackingSorter()
        {
            return new TrackingSorter(CompareRecordedDate);
        }

        public static Comparer<Tracking> CreateVehicleTrackingSorter()
        {
            return new TrackingSorter(CompareVehicle);
        }

        public static Comparer<Tracking> CreateWaypointsTrackingSorter()
        {
            return new TrackingSorter(CompareWaypoints);
        }
    }
}
