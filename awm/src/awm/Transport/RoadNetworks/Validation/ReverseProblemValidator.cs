/*
 * Finds one-way arcs that have no Reverse link although some arc runs from their end back to their
 * begin, and records that arc as LooseReverse. FixLooseReverses handles the other case, two-way
 * arcs without a Reverse. It links each one to the opposite arc when one exists and returns those
 * it could not link. It changes the network's arcs but not Problems.
 */
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using Zalnetec.Library.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    /// <summary>
    /// Finds one-way arcs without a reverse arc although an arc in the opposite direction exists.
    /// </summary>
    public class ReverseProblemValidator : AbstractRoadNetworkValidator<ReverseProblem>
    {
        


        public ReverseProblemValidator(RoadNetwork network, bool useDisabledArcs) : base(network, useDisabledArcs, "Gegenfahrbahnregeln", "Alle Gegenfahrbahnen sind in Ordnung")
        {
        }

        protected override IEnumerable<ReverseProblem> Implementation()
        {
            var sw = Stopwatch.StartNew();
            List<ReverseProblem> problems = new List<ReverseProblem>();
            // Indexes arcs by begin intersection once, so each search for an opposite arc only
            // scans the outgoing arcs of the current arc's end.
            Dictionary<Intersection, List<Arc>> outgoingArcsByIntersection = new Dictionary<Intersection, List<Arc>>();
            foreach (var arc in Network)
            {
                if (!outgoingArcsByIntersection.ContainsKey(arc.Begin))
                {
                    outgoingArcsByIntersection.Add(arc.Begin, new List<Arc>());
                }

                outgoingArcsByIntersection[arc.Begin].Add(arc);
            }

            foreach (var arc in Network)
            {
                // If several arcs lead back, FirstOrDefault takes the first in network order. If
                // the end has no entry, there is no candidate.
                var reverse = outgoingArcsByIntersection.TryGetValue(arc.End, out var outgoing) ? outgoing.Where(x => x.End == arc.Begin).FirstOrDefault() : null;
                if (arc.IsOneway && arc.Reverse == null && reverse != null)
                {

                    problems.Add(new ReverseProblem()
                    {
                        Description = $"Der Streckenabschnitt {arc.Id} ist als Einbahn markiert, hat keine Gegenfahrbahn, es existiert aber ein Streckenabschnitt, der in die entgegengesetzte Richtung führt!",
                        Arc = arc,
                        LooseReverse = reverse,
                    });
                }
            }
            sw.Stop();
            this.GetLogger().InfoFormat("ReverseProblemValidator took {0} seconds", sw.Elapsed.TotalSeconds);
            return problems;
        }

        /// <summary>
        /// Fixes Reverse-Problems where arcs without one-way markers don't have a reverse counterpart, but there is an arc in the opposite direction in the same position.
        /// </summary>
        /// <returns>
        /// Returns a list of problems that couldn't be fixed.
        /// </returns>
        public IReadOnlyCollection<ReverseProblem> FixLooseReverses()
        {
            var errors = new List<ReverseProblem>();
            foreach (var arc in Network)
            {
                if (!arc.IsOneway && arc.Reverse == null)
                {
                    // Begin and end are passed in swapped order to look for an arc running the
                    // opposite way.
                    var reverse = Network.WithIntersections(arc.End, arc.Begin);
                    if (reverse != null)
                    {
                        // The link is set on both arcs, so when the loop later reaches the
                        // partner, its Reverse is already set and it is skipped.
                        arc.Reverse = reverse;
                        reverse.Reverse = arc;
                    }
                    else
                    {
                        // Arcs with no opposite arc are returned. LooseReverse is null here
                        // because arc.Reverse was null.
                        errors.Add(new ReverseProblem()
                        {
                            Description = $"Der Fehler wurde behoben",
                            Arc = arc,
                            LooseReverse = arc.Reverse,
                        });
                    }
                }
            }
            return errors;
        }
    }
}
