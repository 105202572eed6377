/*
 * Simulates emptying one route stop: Weight holds the amount gathered so far. Collect turns that
 * amount into collection events, splitting it evenly across Vats or keeping it whole when there
 * are no vats, and then resets it to zero.
 */
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionEvents;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation
{
    public class ClusterRouteSimulationCollectionPoint
    {
        public decimal Weight { get; set; }

        public Fraction Fraction { get; set; }

        public CollectionPoint CollectionPoint { get; set; }

        public TimeSpan DurationForCollection { get; set; }

        public IReadOnlyCollection<CollectionEvent> Collect()
        {
            var ces = new List<CollectionEvent>();
            if(Vats.Count == 0)
            {
                ces.Add(new CollectionEvent { Weight = Weight });
            }
            else
            {
                foreach(var v in Vats)
                {
                    // For example, a Weight of 90 over three vats gives three events of 30, while
                    // 100 over three gives decimal shares whose sum can fall just short of 100.
                    ces.Add(new CollectionEvent
                    {
                        Vat = v,
                        Weight = Weight / Vats.Count
                    });
                }
            }
            // Because of this reset, a second Collect with no new weight yields zero-weight
            // events.
            Weight = 0;
            return ces;
        }

        public List<CollectionVat> Vats { get; set; } = new List<CollectionVat>();
    }
}
