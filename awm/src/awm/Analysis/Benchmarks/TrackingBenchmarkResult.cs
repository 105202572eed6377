/*
 * Holds the result of comparing one tracking's measured distances and durations against the
 * planned tour it references, and turns that comparison into a state. Callers fill Distances and
 * Durations, then CalculateDeviations subtracts the tour's planned values phase by phase, divides
 * by the planned value, and clamps the NaN and infinite results that zero plans produce.
 * DetermineState then checks those relative deviations against a percentage threshold and sets
 * State to Failed, Successful or Warning. A private flag records that a full calculation has run,
 * so DetermineState only calculates when no earlier call has, and both methods read Tracking.Tour,
 * so a null Tracking makes them throw.
 */
namespace zalnetec.awm.Analysis.Benchmarks
{
    using System;

    using Zennetia.SyraLor;

    using zalnetec.awm.Analysis.Trackings.Blocks;
    using zalnetec.awm.Transport.Trackings;

    /// <summary>
    /// Compares tracked distances and durations with the planned tour per trip phase; absolute
    /// deviation is tracked minus planned, relative is that divided by planned.
    /// </summary>
    public class TrackingBenchmarkResult
    {
        /// <summary>
        /// Becomes true only at the end of a CalculateDeviations run that had a tour; nothing shown
        /// resets it, so once set, DetermineState reuses the stored deviations even if Distances,
        /// Durations or the tour change afterwards.
        /// </summary>
        private bool deviationCalculated;

        /// <summary>
        /// A result starts as Failed with empty values until DetermineState runs.
        /// </summary>
        public TrackingBenchmarkResult(Tracking tracking)
        {
            this.deviationCalculated = false;
            // Failed is also what DetermineState reports when the tracking has no tour, so a fresh
            // result and a tour-less one carry the same state.
            this.State = BenchmarkState.Failed;
            this.Tracking = tracking;
            // CalculateDeviations reads whatever Distances and Durations hold when it runs, so
            // measured values must be assigned to these properties before it is called.
            this.Distances = new DistanceDurationValues();
            this.Durations = new DistanceDurationValues();
        }

        /// <summary>
        /// Source of the planned values: every deviation reads Tracking.Tour.Distances and
        /// Tracking.Tour.Durations, and a null Tour stops both methods from computing anything.
        /// </summary>
        public Tracking Tracking { get; set; }

        /// <summary>
        /// After construction only DetermineState sets this here, to Failed, Successful or Warning;
        /// the public setter also lets outside code change it.
        /// </summary>
        public BenchmarkState State { get; set; }

        /// <summary>
        /// Measured distances per phase; the subtraction against the tour's distances assumes both
        /// sets use the same unit.
        /// </summary>
        public DistanceDurationValues Distances { get; set; }

        public DistanceDurationValues Durations { get; set; }

        /// <summary>
        /// Relative deviations are fractions, not percentages: 0.1 means the tracked value is 10%
        /// above the plan, -0.1 means 10% below, and after clamping a phase with no plan reads
        /// exactly 0, 1 or -1.
        /// </summary>
        public double ApproachDistanceRelativeDeviation { get; set; }

        public double CollectionDistanceRelativeDeviation { get; set; }

        public double ConnectionDistanceRelativeDeviation { get; set; }

        public double MixedCollectionConnectionDistanceRelativeDeviation { get; set; }

        public double DumpDrivingDistanceRelativeDeviation { get; set; }

        public double DumpDistanceRelativeDeviation { get; set; }

        public double ReturnDistanceRelativeDeviation { get; set; }

        public double TotalDistanceRelativeDeviation { get; set; }

        /// <summary>
        /// Absolute deviations are tracked minus planned in the values' own unit, so a positive
        /// value means more was driven than planned; unlike the relative ones they are not clamped.
        /// </summary>
        public double ApproachDistanceAbsoluteDeviation { get; set; }

        public double CollectionDistanceAbsoluteDeviation { get; set; }

        public double ConnectionDistanceAbsoluteDeviation { get; set; }

        public double MixedCollectionConnectionDistanceAbsoluteDeviation { get; set; }

        public double DumpDrivingDistanceAbsoluteDeviation { get; set; }

        public double DumpDistanceAbsoluteDeviation { get; set; }

        public double ReturnDistanceAbsoluteDeviation { get; set; }

        public double TotalDistanceAbsoluteDeviation { get; set; }

        /// <summary>
        /// Duration deviations are computed the same way from Durations and the tour's Durations,
        /// after the distance ones in the same CalculateDeviations run.
        /// </summary>
        public double ApproachDurationRelativeDeviation { get; set; }

        public double CollectionDurationRelativeDeviation { get; set; }

        public double ConnectionDurationRelativeDeviation { get; set; }

        public double MixedCollectionConnectionDurationRelativeDeviation { get; set; }

        public double DumpDrivingDurationRelativeDeviation { get; set; }

        public double DumpDurationRelativeDeviation { get; set; }

        public double ReturnDurationRelativeDeviation { get; set; }

        public double TotalDurationRelativeDeviation { get; set; }

        public double ApproachDurationAbsoluteDeviation { get; set; }

        public double CollectionDurationAbsoluteDeviation { get; set; }

        public double ConnectionDurationAbsoluteDeviation { get; set; }

        public double MixedCollectionConnectionDurationAbsoluteDeviation { get; set; }

        public double DumpDrivingDurationAbsoluteDeviation { get; set; }

        public double DumpDurationAbsoluteDeviation { get; set; }

        public double ReturnDurationAbsoluteDeviation { get; set; }

        public double TotalDurationAbsoluteDeviation { get; set; }

        /// <summary>
        /// Converts acceptableDeviation from percent to a fraction, makes sure deviations exist,
        /// then compares the absolute value of each checked relative deviation against it with a
        /// strict greater-than, so a deviation exactly at the limit still passes. Example: planned
        /// total 50 km, tracked 55 km gives 0.1; with acceptableDeviation 10 the limit is 0.1 and
        /// the state stays Successful, while 56 km gives 0.12 and Warning. The result is stored in
        /// State and also returned.
        /// </summary>
        public BenchmarkState DetermineState(double acceptableDeviation)
        {
            // Turns a percentage into a fraction, e.g. 10 becomes 0.1.
            acceptableDeviation = acceptableDeviation / 100;

            // Without a planned tour there is nothing to compare, so the state is Failed and no
            // deviations are computed.
            if (this.Tracking.Tour == null)
            {
                // This also overwrites any Successful or Warning state left by an earlier call
                // made while a tour was present.
                this.State = BenchmarkState.Failed;
            }
            else
            {
                // Deviations are computed once; a later change to Distances or Durations is not
                // picked up here unless CalculateDeviations is called again.
                if (! this.deviationCalculated)
                {
                    // The flag lets a caller that already ran CalculateDeviations avoid a second
                    // pass; without a tour the branch above is taken instead, so the flag never
                    // matters there.
                    this.CalculateDeviations();
                }

                // Successful is assumed first and only downgraded below; once a tour exists no
                // path here leads back to Failed.
                this.State = BenchmarkState.Successful;

                // check against epsilon
                if (Math.Abs(this.TotalDistanceRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.ApproachDistanceRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.CollectionDistanceRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.ConnectionDistanceRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.DumpDrivingDistanceRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.ReturnDistanceRelativeDeviation) > acceptableDeviation)
                {
                    // Distance checks cover total, approach, collection, connection, dump driving
                    // and return; the mixed collection-connection and dump-alone distance
                    // deviations are not tested, though dump distance is still inside the
                    // dump-driving figure.
                    this.State = BenchmarkState.Warning;
                }
                else if (Math.Abs(this.TotalDurationRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.ApproachDurationRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.CollectionDurationRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.ConnectionDurationRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.DumpDrivingDurationRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.DumpDurationRelativeDeviation) > acceptableDeviation
                    || Math.Abs(this.ReturnDurationRelativeDeviation) > acceptableDeviation)
                {
                    // Durations are tested only when every distance check passed; either branch
                    // yields Warning, so the order does not change the outcome. Here dump duration
                    // is tested on its own, while mixed collection-connection duration is not.
                    this.State = BenchmarkState.Warning;
                }
            }

            // Returning State lets callers use the value directly, while the property keeps it for
            // later reads.
            return this.State;
        }

        /// <summary>
        /// Fills all 32 deviation properties from Distances, Durations and Tracking.Tour in a fixed
        /// order: absolute distance, relative distance, clamping, then the same three steps for
        /// durations, then the flag. It can be called directly, and each call recomputes everything
        /// from current values, which is the only way to refresh deviations once the flag is set.
        /// </summary>
        public void CalculateDeviations()
        {
            // With no tour, every deviation keeps its old value and the flag stays unset.
            if (this.Tracking.Tour == null)
            {
                // Because the flag stays false here, a tour attached later still makes
                // DetermineState run the full calculation.
                return;
            }

            // distance total
            this.ApproachDistanceAbsoluteDeviation = this.Distances.Approach - this.Tracking.Tour.Distances.Approach;
            // Each absolute deviation subtracts the planned value from the measured one for the
            // same phase, e.g. collection tracked 20 km against planned 18 km gives 2.
            this.CollectionDistanceAbsoluteDeviation = this.Distances.Collection - this.Tracking.Tour.Distances.Collection;
            this.ConnectionDistanceAbsoluteDeviation = this.Distances.Connection - this.Tracking.Tour.Distances.Connection;
            this.MixedCollectionConnectionDistanceAbsoluteDeviation = this.Distances.MixedCollectionConnection - this.Tracking.Tour.Distances.MixedCollectionConnection;
            // Dump-driving distance includes dump distance on both sides, unlike its duration,
            // which compares dump driving alone.
            this.DumpDrivingDistanceAbsoluteDeviation = this.Distances.DumpDriving + this.Distances.Dump - this.Tracking.Tour.Distances.DumpDriving - this.Tracking.Tour.Distances.Dump;
            // Dump distance is compared alone here as well as inside the dump-driving figure
            // above, so a dump deviation shows up in both properties.
            this.DumpDistanceAbsoluteDeviation = this.Distances.Dump - this.Tracking.Tour.Distances.Dump;
            this.ReturnDistanceAbsoluteDeviation = this.Distances.Return - this.Tracking.Tour.Distances.Return;
            // The total is compared against the tour's own Total, not built from the phase
            // deviations, so it need not equal their sum.
            this.TotalDistanceAbsoluteDeviation = this.Distances.Total - this.Tracking.Tour.Distances.Total;

            // distances
            this.ApproachDistanceRelativeDeviation = this.ApproachDistanceAbsoluteDeviation / this.Tracking.Tour.Distances.Approach;
            // Each relative deviation divides the absolute deviation by the planned value of that
            // phase, so 2 km over a planned 18 km gives about 0.111.
            this.CollectionDistanceRelativeDeviation = this.CollectionDistanceAbsoluteDeviation / this.Tracking.Tour.Distances.Collection;
            this.ConnectionDistanceRelativeDeviation = this.ConnectionDistanceAbsoluteDeviation / this.Tracking.Tour.Distances.Connection;
            this.MixedCollectionConnectionDistanceRelativeDeviation = this.MixedCollectionConnectionDistanceAbsoluteDeviation / this.Tracking.Tour.Distances.MixedCollectionConnection;
            // The divisor matches the summed numerator, e.g. 12 km driven against 8+2 km planned
            // gives 0.2.
            this.DumpDrivingDistanceRelativeDeviation = this.DumpDrivingDistanceAbsoluteDeviation / (this.Tracking.Tour.Distances.Dump + this.Tracking.Tour.Distances.DumpDriving);
            // The dump relative deviation divides by the dump plan alone, matching its absolute
            // numerator.
            this.DumpDistanceRelativeDeviation = this.DumpDistanceAbsoluteDeviation / this.Tracking.Tour.Distances.Dump;
            this.ReturnDistanceRelativeDeviation = this.ReturnDistanceAbsoluteDeviation / this.Tracking.Tour.Distances.Return;
            // A planned total of 0 makes this NaN or infinite as well; the clamping below handles
            // it like any phase.
            this.TotalDistanceRelativeDeviation = this.TotalDistanceAbsoluteDeviation / this.Tracking.Tour.Distances.Total;


            // A planned value of 0 makes division give NaN (0/0) or infinity; these are clamped so
            // a phase that is in neither plan nor track counts as 0, and an unplanned phase counts
            // as plus or minus 100%.
            if (double.IsNaN(this.ApproachDistanceRelativeDeviation))
            {
                // Example: planned 0 and tracked 0 gives 0/0, which is NaN; stored as 0 it can
                // never raise a warning.
                this.ApproachDistanceRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.ApproachDistanceRelativeDeviation))
            {
                this.ApproachDistanceRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.ApproachDistanceRelativeDeviation))
            {
                // Because the state test uses a strict greater-than, a clamped 1 warns for any
                // acceptableDeviation below 100 but never at 100 or more; for example planned 0 km
                // and tracked 3 km gives 3/0, positive infinity, stored as 1.
                this.ApproachDistanceRelativeDeviation = 1;
            }

            // Each remaining block repeats the same three-way clamp for its own property; only one
            // branch can apply, and finite values pass through unchanged.
            if (double.IsNaN(this.CollectionDistanceRelativeDeviation))
            {
                this.CollectionDistanceRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.CollectionDistanceRelativeDeviation))
            {
                this.CollectionDistanceRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.CollectionDistanceRelativeDeviation))
            {
                this.CollectionDistanceRelativeDeviation = 1;
            }

            if (double.IsNaN(this.ConnectionDistanceRelativeDeviation))
            {
                this.ConnectionDistanceRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.ConnectionDistanceRelativeDeviation))
            {
                this.ConnectionDistanceRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.ConnectionDistanceRelativeDeviation))
            {
                this.ConnectionDistanceRelativeDeviation = 1;
            }

            if (double.IsNaN(this.MixedCollectionConnectionDistanceRelativeDeviation))
            {
                this.MixedCollectionConnectionDistanceRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.MixedCollectionConnectionDistanceRelativeDeviation))
            {
                this.MixedCollectionConnectionDistanceRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.MixedCollectionConnectionDistanceRelativeDeviation))
            {
                this.MixedCollectionConnectionDistanceRelativeDeviation = 1;
            }

            if (double.IsNaN(this.DumpDrivingDistanceRelativeDeviation))
            {
                this.DumpDrivingDistanceRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.DumpDrivingDistanceRelativeDeviation))
            {
                this.DumpDrivingDistanceRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.DumpDrivingDistanceRelativeDeviation))
            {
                this.DumpDrivingDistanceRelativeDeviation = 1;
            }

            if (double.IsNaN(this.DumpDistanceRelativeDeviation))
            {
                this.DumpDistanceRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.DumpDistanceRelativeDeviation))
            {
                this.DumpDistanceRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.DumpDistanceRelativeDeviation))
            {
                this.DumpDistanceRelativeDeviation = 1;
            }

            if (double.IsNaN(this.ReturnDistanceRelativeDeviation))
            {
                this.ReturnDistanceRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.ReturnDistanceRelativeDeviation))
            {
                this.ReturnDistanceRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.ReturnDistanceRelativeDeviation))
            {
                this.ReturnDistanceRelativeDeviation = 1;
            }

            if (double.IsNaN(this.TotalDistanceRelativeDeviation))
            {
                this.TotalDistanceRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.TotalDistanceRelativeDeviation))
            {
                this.TotalDistanceRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.TotalDistanceRelativeDeviation))
            {
                this.TotalDistanceRelativeDeviation = 1;
            }

            // durations total
            this.ApproachDurationAbsoluteDeviation = this.Durations.Approach - this.Tracking.Tour.Durations.Approach;
            // Duration absolute deviations subtract the tour's planned duration from the measured
            // one per phase, in whatever unit the two Durations sets share.
            this.CollectionDurationAbsoluteDeviation = this.Durations.Collection - this.Tracking.Tour.Durations.Collection;
            this.ConnectionDurationAbsoluteDeviation = this.Durations.Connection - this.Tracking.Tour.Durations.Connection;
            this.MixedCollectionConnectionDurationAbsoluteDeviation = this.Durations.MixedCollectionConnection - this.Tracking.Tour.Durations.MixedCollectionConnection;
            this.DumpDrivingDurationAbsoluteDeviation = this.Durations.DumpDriving - this.Tracking.Tour.Durations.DumpDriving;
            this.DumpDurationAbsoluteDeviation = this.Durations.Dump - this.Tracking.Tour.Durations.Dump;
            this.ReturnDurationAbsoluteDeviation = this.Durations.Return - this.Tracking.Tour.Durations.Return;
            // As with distances, the total duration uses the tour's Total directly rather than a
            // sum of phases.
            this.TotalDurationAbsoluteDeviation = this.Durations.Total - this.Tracking.Tour.Durations.Total;

            // durations
            this.ApproachDurationRelativeDeviation = this.ApproachDurationAbsoluteDeviation / this.Tracking.Tour.Durations.Approach;
            // E.g. collection tracked 100 against planned 80 gives 20/80 = 0.25, which warns at
            // any acceptableDeviation below 25.
            this.CollectionDurationRelativeDeviation = this.CollectionDurationAbsoluteDeviation / this.Tracking.Tour.Durations.Collection;
            this.ConnectionDurationRelativeDeviation = this.ConnectionDurationAbsoluteDeviation / this.Tracking.Tour.Durations.Connection;
            this.MixedCollectionConnectionDurationRelativeDeviation = this.MixedCollectionConnectionDurationAbsoluteDeviation / this.Tracking.Tour.Durations.MixedCollectionConnection;
            // The divisor is the dump-driving plan alone, matching the numerator, so a plan with
            // dump time but zero dump-driving time still reaches the clamp below.
            this.DumpDrivingDurationRelativeDeviation = this.DumpDrivingDurationAbsoluteDeviation / this.Tracking.Tour.Durations.DumpDriving;
            this.DumpDurationRelativeDeviation = this.DumpDurationAbsoluteDeviation / this.Tracking.Tour.Durations.Dump;
            this.ReturnDurationRelativeDeviation = this.ReturnDurationAbsoluteDeviation / this.Tracking.Tour.Durations.Return;
            this.TotalDurationRelativeDeviation = this.TotalDurationAbsoluteDeviation / this.Tracking.Tour.Durations.Total;


            // Same clamping as for distances: NaN becomes 0 and infinity becomes plus or minus 1.
            if (double.IsNaN(this.ApproachDurationRelativeDeviation))
            {
                this.ApproachDurationRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.ApproachDurationRelativeDeviation))
            {
                this.ApproachDurationRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.ApproachDurationRelativeDeviation))
            {
                this.ApproachDurationRelativeDeviation = 1;
            }

            if (double.IsNaN(this.CollectionDurationRelativeDeviation))
            {
                this.CollectionDurationRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.CollectionDurationRelativeDeviation))
            {
                this.CollectionDurationRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.CollectionDurationRelativeDeviation))
            {
                this.CollectionDurationRelativeDeviation = 1;
            }

            if (double.IsNaN(this.ConnectionDurationRelativeDeviation))
            {
                this.ConnectionDurationRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.ConnectionDurationRelativeDeviation))
            {
                this.ConnectionDurationRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.ConnectionDurationRelativeDeviation))
            {
                this.ConnectionDurationRelativeDeviation = 1;
            }

            if (double.IsNaN(this.MixedCollectionConnectionDurationRelativeDeviation))
            {
                this.MixedCollectionConnectionDurationRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.MixedCollectionConnectionDurationRelativeDeviation))
            {
                this.MixedCollectionConnectionDurationRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.MixedCollectionConnectionDurationRelativeDeviation))
            {
                this.MixedCollectionConnectionDurationRelativeDeviation = 1;
            }

            // A zero planned dump-driving duration with measured time, for instance 0 planned and
            // 5 tracked, becomes 1 here.
            if (double.IsNaN(this.DumpDrivingDurationRelativeDeviation))
            {
                this.DumpDrivingDurationRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.DumpDrivingDurationRelativeDeviation))
            {
                this.DumpDrivingDurationRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.DumpDrivingDurationRelativeDeviation))
            {
                this.DumpDrivingDurationRelativeDeviation = 1;
            }

            if (double.IsNaN(this.DumpDurationRelativeDeviation))
            {
                this.DumpDurationRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.DumpDurationRelativeDeviation))
            {
                this.DumpDurationRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.DumpDurationRelativeDeviation))
            {
                this.DumpDurationRelativeDeviation = 1;
            }

            if (double.IsNaN(this.ReturnDurationRelativeDeviation))
            {
                this.ReturnDurationRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.ReturnDurationRelativeDeviation))
            {
                this.ReturnDurationRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.ReturnDurationRelativeDeviation))
            {
                this.ReturnDurationRelativeDeviation = 1;
            }

            // Total duration is clamped last; after this block every relative deviation is finite,
            // because NaN and both infinities have been replaced.
            if (double.IsNaN(this.TotalDurationRelativeDeviation))
            {
                this.TotalDurationRelativeDeviation = 0;
            }
            else if (double.IsNegativeInfinity(this.TotalDurationRelativeDeviation))
            {
                this.TotalDurationRelativeDeviation = -1;
            }
            else if (double.IsPositiveInfinity(this.TotalDurationRelativeDeviation))
            {
                this.TotalDurationRelativeDeviation = 1;
            }

            // Set only after a full run with a tour, so DetermineState can skip the work next
            // time.
            this.deviationCalculated = true;
        }
    }
}
