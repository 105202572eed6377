/*
 * One cost-matrix entry holding the distance in meters and duration in whole seconds between two
 * positions.
 */
namespace zalnetec.awm.Optimus.Model
{
    public class CostMatrixEntry
    {
        public Position From { get; set; }

        public Position To { get; set; }

        public double DistanceInMeters { get; set; }

        public long DurationInSeconds { get; set; }
    }
}
