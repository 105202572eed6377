using System;
using System.Collections.Generic;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Analysis.Trackings
{
    /// <summary>
    /// Eine Leerung, für die ein langer Anfahrts- und Verbindungsweg gefahren wurde: die
    /// Wegpunkte davor und danach mit Strecke (km) und Dauer sowie ihr Anteil an der ganzen Tour.
    /// </summary>
    public class InefficientCollection
    {
        public TrackingWaypoint Waypoint { get; set; }

        public List<TrackingWaypoint> Approach { get; set; }

        public double ApproachDistance { get; set; }

        public TimeSpan ApproachDuration { get; set; }

        public List<TrackingWaypoint> Connection { get; set; }

        public double ConnectionDistance { get; set; }

        public TimeSpan ConnectionDuration { get; set; }

        /// <summary>
        /// Anteil von Anfahrt und Verbindung an der Tourstrecke (0..1).
        /// </summary>
        public double DailyPercentageDistance { get; set; }

        /// <summary>
        /// Anteil von Anfahrt und Verbindung an der Tourdauer (0..1).
        /// </summary>
        public double DailyPercentageDuration { get; set; }
    }
}
