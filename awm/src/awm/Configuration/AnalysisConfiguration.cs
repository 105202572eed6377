/*
 * Holds the tuning values for tracking analysis: benchmark threshold, connection length, dump
 * detection, break detection, waypoint duration search and the defaults for track compression.
 * Each value is a plain property over a backing field whose initializer is the default. There is
 * no range check and no change notification, so whatever a caller or a deserializer sets is stored
 * as given. DefaultBenchmarkType has no initializer and starts at the zero value of its enum.
 */
using zalnetec.awm.Analysis.Benchmarks;
using zalnetec.awm.Analysis.Trackings;

namespace zalnetec.awm.Configuration
{
    public class AnalysisConfiguration
    {
        /// <summary>
        /// A double, unlike most of the settings here, so a fractional threshold such as 20.5 is
        /// kept; the int settings below cannot hold fractions.
        /// </summary>
        private double trackingBenchmarkThreshold = 20;
        public double TrackingBenchmarkThreshold { get { return trackingBenchmarkThreshold; } set { trackingBenchmarkThreshold = value; } }

        private int minConnectionLength = 500;
        public int MinConnectionLength { get { return minConnectionLength; } set { minConnectionLength = value; } }

        public BenchmarkType DefaultBenchmarkType { get; set; }

        private int dumpArea = 200;
        public int DumpArea { get { return dumpArea; } set { dumpArea = value; } }

        private int minDurationBetweenDumps = 60;
        public int MinDurationBetweenDumps { get { return minDurationBetweenDumps; } set { minDurationBetweenDumps = value; } }

        private int minDurationFromStartToFirstDump = 60;
        public int MinDurationFromStartToFirstDump { get { return minDurationFromStartToFirstDump; } set { minDurationFromStartToFirstDump = value; } }

        private int searchRadiusForWaypointDurationCalculation = 5;
        public int SearchRadiusForWaypointDurationCalculation { get { return searchRadiusForWaypointDurationCalculation; } set { searchRadiusForWaypointDurationCalculation = value; } }

        private int minBreakTimeLeap = 15;
        public int MinBreakTimeLeap { get { return minBreakTimeLeap; } set { minBreakTimeLeap = value; } }

        private int maxBreakMovementRange = 50;
        public int MaxBreakMovementRange { get { return maxBreakMovementRange; } set { maxBreakMovementRange = value; } }

        private int searchRadiusBreakLocations = 100;
        public int SearchRadiusBreakLocations { get { return searchRadiusBreakLocations; } set { searchRadiusBreakLocations = value; } }

        /// <summary>
        /// Starts at None, the only member of this enum that the class names; any other preparation
        /// mode has to be set explicitly.
        /// </summary>
        private TrackingAnalysisPreparationMode prepareForAnalysisMode = TrackingAnalysisPreparationMode.None;
        public TrackingAnalysisPreparationMode PrepareForAnalysisMode { get { return prepareForAnalysisMode; } set { prepareForAnalysisMode = value; } }

        /// <summary>
        /// The three compression switches all default to true, so duplicates, near points and path
        /// points are removed unless a caller turns a switch off.
        /// </summary>
        private bool defaultCompressionDeleteDuplicates = true;
        public bool DefaultCompressionDeleteDuplicates { get { return defaultCompressionDeleteDuplicates; } set { defaultCompressionDeleteDuplicates = value; } }

        private bool defaultCompressionDeleteNearPoints = true;
        public bool DefaultCompressionDeleteNearPoints { get { return defaultCompressionDeleteNearPoints; } set { defaultCompressionDeleteNearPoints = value; } }

        private int defaultCompressionDeleteNearPointsDistance = 8;
        public int DefaultCompressionDeleteNearPointsDistance { get { return defaultCompressionDeleteNearPointsDistance; } set { defaultCompressionDeleteNearPointsDistance = value; } }

        private bool defaultCompressionDeletePathPoints = true;
        public bool DefaultCompressionDeletePathPoints { get { return defaultCompressionDeletePathPoints; } set { defaultCompressionDeletePathPoints = value; } }

        /// <summary>
        /// Deviation, minimum and maximum path distance are independent doubles; nothing here keeps
        /// the minimum (100) below the maximum (1000) when either one is changed.
        /// </summary>
        private double defaultCompressionPathDeviation = 10;
        public double DefaultCompressionPathDeviation { get { return defaultCompressionPathDeviation; } set { defaultCompressionPathDeviation = value; } }

        private double defaultCompressionPathMinDistance = 100;
        public double DefaultCompressionPathMinDistance { get { return defaultCompressionPathMinDistance; } set { defaultCompressionPathMinDistance = value; } }

        private double defaultCompressionPathMaxDistance = 1000;
        public double DefaultCompressionPathMaxDistance { get { return defaultCompressionPathMaxDistance; } set { defaultCompressionPathMaxDistance = value; } }

        /// <summary>
        /// Does nothing beyond the field initializers, so a new instance always carries the
        /// defaults listed above.
        /// </summary>
        public AnalysisConfiguration() { }
    }
}
