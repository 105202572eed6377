/*
 * Holds a predicted cluster tour split into six distance-and-duration legs plus the number of
 * dumps, and sums the legs into total distance and total duration.
 */
using System;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Planning.Clustering.Analysis.Prediction
{
    public class ClusterPredictionResult
    {
        public zalnetec.awm.Transport.DistanceAndDuration Approach { get; set; }
        public zalnetec.awm.Transport.DistanceAndDuration Collection { get; set; }
        public zalnetec.awm.Transport.DistanceAndDuration Connection { get; set; }
        public zalnetec.awm.Transport.DistanceAndDuration DumpDriving { get; set; }
        public zalnetec.awm.Transport.DistanceAndDuration Dumping { get; set; }
        public zalnetec.awm.Transport.DistanceAndDuration Return { get; set; }
        public int NumberOfDumps { get; set; }

        /// <summary>
        /// Dumping is left out of this distance sum but is included in TotalDuration below.
        /// </summary>
        public double TotalDistance => Approach.Distance + Collection.Distance + Connection.Distance + DumpDriving.Distance + Return.Distance;
        public TimeSpan TotalDuration => new TimeSpan() + Approach.Duration + Collection.Duration + Connection.Duration + DumpDriving.Duration + Return.Duration + Dumping.Duration;
    }
}
