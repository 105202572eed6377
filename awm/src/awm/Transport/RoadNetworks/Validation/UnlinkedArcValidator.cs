/*
 * For each intersection inside the optional region, looks for arc segments within the search
 * radius that belong to arcs not starting or ending there, and reports each as a possible unlinked
 * arc. The arc and intersection lists are taken from the network once, in the constructor. Every
 * intersection is compared with every arc, so the work grows with their product. Intersections are
 * processed one after another, and progress is reported after each one through the shared counter.
 */
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using Zalnetec.Library.Data.Collections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    /// <summary>
    /// Finds arcs that pass close to an intersection without being connected to it.
    /// </summary>
    public class UnlinkedArcValidator : AbstractRoadNetworkValidator<UnlinkedArcProblem>
    {
        private GeographicRegion region;
        private List<Arc> arcs;
        private IEnumerable<Intersection> intersections;
        private double radius;

        private int counter = 0;
        private ConcurrentBag<Arc> problemArcs = new ConcurrentBag<Arc>();

        public UnlinkedArcValidator(RoadNetwork network, double searchRadius, GeographicRegion region, bool useDisabledArcs) : base(network, useDisabledArcs, "Unverbundene Streckenabschnitte", "Es wurden keine unverbundenen Streckenabschnitte gefunden")
        {
            // Snapshot taken at construction; arcs added to the network later are not examined.
            arcs = network.GetAllArcs(true);
            intersections = network.GetIntersections(false);
            radius = searchRadius;
            this.region = region;
        }
        List<ValuePair<Node, Node>> GetFilteredSegmentsInRange(Intersection i)
        {
            var filtered = new List<ValuePair<Node, Node>>();
            foreach (var a in arcs)
            {
                if (!IsPartOf(i, a))
                {
                    // The returned node pair is kept only when both nodes are set and IsPartOf
                    // does not tie it to this intersection.
                    var result = RoadNetworkHelper.GetNearestSegment(i.Position, a, radius);
                    if(result.First != null && result.Second != null && !IsPartOf(i, result.First, result.Second))
                    {
                        filtered.Add(result);
                    }
                }
            }
            return filtered;
        }

        /// <summary>
        /// A pair with an intersection at either end is never treated as part of i. Otherwise, the
        /// first node's arc decides whether the pair touches i.
        /// </summary>
        private bool IsPartOf(Intersection i, Node n1, Node n2)
        {
            if (n1 is Intersection)
            {
                return false;
            }
            if(n2 is Intersection)
            {
                return false;
            }
            return IsPartOf(i, n1.Arc);
        }
        private bool IsPartOf(Intersection i, Arc a)
        {
            return a.Begin.Equals(i) || a.End.Equals(i);
        }

        private bool AlreadyDetected(Arc arc)
        {
            return problemArcs.Contains(arc);
        }

        protected override IEnumerable<UnlinkedArcProblem> Implementation()
        {
            ConcurrentBag<UnlinkedArcProblem> problems = new ConcurrentBag<UnlinkedArcProblem>();
            foreach (var i in intersections)
            {
                ProcessIntersection(i, problems);
            }
            return problems;
        }

        private void ProcessIntersection(Intersection i, ConcurrentBag<UnlinkedArcProblem> problems)
        {
            
            
            // A null region means every intersection is checked.
            if (this.region == null || (this.region != null && this.region.Contains(i.Position)))
            {
                var segments = GetFilteredSegmentsInRange(i);
                foreach (var segment in segments)
                {
                    if (!AlreadyDetected(segment.First.Arc))
                    {
                        // Warnings are numbered from the bag's current count. Because
                        // intersections run one after another, the numbers are consecutive across
                        // the whole run.
                        string description = $"Warnung {problems.Count + 1}: Möglicher unverbundener Streckenabschnitt";
                        problems.Add(new UnlinkedArcProblem()
                        {
                            Description = description,
                            Intersection = i,
                            ArcSegment = segment,
                            BypassSegment = segment,
                        });
                    }
                }
            }
            Interlocked.Increment(ref counter);
            // The total is recomputed with Count() on each call, which enumerates the intersection
            // sequence every time.
            OnProgressChanged(counter,intersections.Count(), true);
        }
    }
}
