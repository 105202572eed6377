/*
 * Holds the outcome of one collection: collected weight, service and collection time, and the vats
 * that were emptied. Add folds further results into this one, and ToString formats a one-line
 * summary.
 */
using Zalnetec.Library.Extensions;
using zalnetec.awm.Simulations.CollectionVats;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Simulations.CollectionPoints
{
    public class CollectionResult
    {
        public double Weight { get; set; }
        /// <summary>
        /// Collect sets only CollectionDuration, so ServiceDuration stays zero unless a caller sets
        /// it.
        /// </summary>
        public TimeSpan ServiceDuration { get; set; } = new TimeSpan(0);
        public TimeSpan CollectionDuration { get; set; } = new TimeSpan(0);
        public List<SimulationCollectionVat> Vats { get; set; } = new List<SimulationCollectionVat>();

        public TimeSpan Duration
        {
            get
            {
                return this.ServiceDuration + this.CollectionDuration;
            }
        }

        /// <summary>
        /// Mutates this instance by summing weights and durations. The other result's vats are
        /// appended, so both results then refer to the same vat objects.
        /// </summary>
        public virtual void Add(CollectionResult collectionResult)
        {
            this.Weight += collectionResult.Weight;
            this.ServiceDuration = this.ServiceDuration.Add(collectionResult.ServiceDuration);
            this.CollectionDuration = this.CollectionDuration.Add(collectionResult.CollectionDuration);
            this.Vats.AddRange(collectionResult.Vats);
        }

        public bool IsCollected
        {
            get
            {
                // Either positive collection time or positive weight marks the result as
                // collected, so an entry with time but zero weight still counts.
                return this.CollectionDuration.Ticks > 0 || this.Weight > 0;
            }
        }

        public override string ToString()
        {
            // Weight is shown with two decimals and the total duration in whole seconds, both
            // formatted culture-invariantly.
            return $"Gewicht: {this.Weight.ToInvariantString(2)} kg, Zeit: {this.Duration.TotalSeconds.ToInvariantString(0)} Sekunden, Behälter: {this.Vats.Count()}";
        }
    }

}
