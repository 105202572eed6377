/*
 * Checks each arc's one-way flag against whether it has a Reverse arc. A one-way arc that has a
 * reverse and a two-way arc that lacks one are both reported.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    /// <summary>
    /// Checks the one-way markers of the arcs against the existence of reverse arcs.
    /// </summary>
    public class OnewayValidator : AbstractRoadNetworkValidator<OnewayProblem>
    {


        public OnewayValidator(RoadNetwork network, bool useDisabledArcs) : base(network, useDisabledArcs, "Einbahnregeln", "Alle Einbahnen sind in Ordnung")
        {
        }

        protected override IEnumerable<OnewayProblem> Implementation()
        {
            ConcurrentBag<OnewayProblem> problems = new ConcurrentBag<OnewayProblem>();
            // Arcs are examined in parallel, so problems collect in a ConcurrentBag and come back
            // in no fixed order.
            Parallel.ForEach(Network, a =>
            {
                if (a.IsOneway && a.Reverse != null)
                {
                    problems.Add(new OnewayProblem()
                    {
                        Description = $"Die Einbahn {a.Id} hat einen Streckenabschnitt in Gegenrichtung",
                        Arc = a,
                    });
                }
                else if (!a.IsOneway && a.Reverse == null)
                {
                    problems.Add(new OnewayProblem()
                    {
                        Description = $"Der Streckenabschnitt {a.Id} ist keine Einbahn hat aber auch keine Gegenfahrbahn",
                        Arc = a,
                    });
                }
            });
            return problems.ToList();
        }


    }
}
