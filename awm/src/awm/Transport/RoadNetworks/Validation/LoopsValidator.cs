/*
 * Flags every arc whose Begin equals its End as a loop, one problem per such arc.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    /// <summary>
    /// Finds arcs that begin and end at the same intersection.
    /// </summary>
    public class LoopsValidator : AbstractRoadNetworkValidator<LoopsProblem>
    {


        public LoopsValidator(RoadNetwork network, bool useDisabledArcs) : base(network, useDisabledArcs, "Schleifenregeln", "Es wurden keine Schleifen gefunden")
        {
        }

        protected override IEnumerable<LoopsProblem> Implementation()
        {
            ConcurrentBag<LoopsProblem> problems = new ConcurrentBag<LoopsProblem>();
            // Arcs are checked in parallel, so problems are gathered in a ConcurrentBag, and the
            // returned list has no fixed order between runs.
            Parallel.ForEach(Network, a =>
            {
                if (a.Begin == a.End)
                {
                    problems.Add(new LoopsProblem()
                    {
                        Description = $"Der Streckenabschnitt {a.Id} ist eine Schleife",
                        Arc = a,
                    });
                }
            });
            // The bag is copied into a list after all the parallel work has finished.
            return problems.ToList();
        }


    }
}
