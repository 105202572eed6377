using Zennetia.SyraLor;

using zalnetec.awm.Analysis.Trackings.Blocks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Database;
using System.Collections.Generic;

namespace zalnetec.awm.Analysis.Benchmarks
{
    public static class TrackingBenchmarker
    {
        /// <summary>
        /// acceptableDeviation is a percentage; DetermineState divides it by 100, so 10 allows a
        /// 0.1 relative deviation.
        /// </summary>
        public static TrackingBenchmarkResult Benchmark(Tracking t, double acceptableDeviation)
        {
            var result = new TrackingBenchmarkResult(t);

            // use track points of "complete" tracking
            var blockSet = TrackingBlockSet.From(t);
            blockSet.CalculateDurations();
            // Durations and distances are computed on the block set before converting them to
            // result values.
            blockSet.CalculateDistances(false);

            // ... and recalculate distances and durations
            result.Distances = blockSet.ConvertToDistanceValues(DistanceUnit.Kilometers);
            result.Durations = blockSet.ConvertToDurationValues();

            // calculate absolute and relative deviation
            result.CalculateDeviations();

            // determine state (with accetable deviation epsilon)
            result.DetermineState(acceptableDeviation);

            return result;
        }

        public static IList<int> GetUnacceptedTrackingIds(ResourceManager resources)
        {
            // Relies on the database being an PrisatraDatabaseFacade; any other type makes the cast
            // give null and the call throw.
            var db = resources.Database as PrisatraDatabaseFacade;
            return db.GetUnacceptedTrackingIds();
        }

        public static void AcceptBenchmark(ResourceManager resources, Tracking tracking)
        {
            // The flag is set before saving so the update writes the accepted state.
            tracking.BenchmarkAccepted = true;
            var db = resources.Database as PrisatraDatabaseFacade;
            db.UpdateTrackingBenchmarkState(tracking);
        }
    }
}
