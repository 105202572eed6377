/*
 * Describes one strongly connected component found by ComponentValidator: its intersections, the
 * arcs touching them and a random colour for display. The arc list is either handed in through
 * SetArcs or computed lazily from the network on first access. It is discarded whenever
 * Intersections is replaced. The bounding box spans the intersection positions.
 */
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Validation.Problems
{
    public class ComponentProblem : AbstractRoadNetworkValidationProblem
    {
        private readonly RoadNetwork network;
        private List<Arc> arcs;
        private List<zalnetec.awm.Transport.Intersections.Intersection> intersections = new List<Intersection>();
        private HashSet<Intersection> intersectionSet = new HashSet<Intersection>();
        /// <summary>
        /// The constructor assigns a second random colour through the property, which also raises a
        /// change notification.
        /// </summary>
        Color color = RandomColors.GetRandomColor();

        public ComponentProblem(RoadNetwork network) : base()
        {
            Intersections = new List<Intersection>();
            Color = RandomColors.GetRandomColor();
            this.network = network;
        }

        /// <summary>
        /// List of intersections in the component
        /// </summary>
        public List<awm.Transport.Intersections.Intersection> Intersections 
        {
            get => intersections;
            set
            {
                // Null becomes an empty list. The lookup set is rebuilt to match, and cached arcs
                // are dropped so that Arcs recomputes from the new intersections.
                intersections = value ?? new List<Intersection>();
                intersectionSet = new HashSet<Intersection>(intersections);
                arcs = null;
            }
        }
        private bool ContainsIntersection(Intersection intersection)
        {
            return intersection != null && intersectionSet.Contains(intersection);
        }

        /// <summary>
        /// List of arcs in the component
        /// </summary>
        public List<Arc> Arcs
        {
            // Selects every network arc with either end in the component, using the hash set for
            // fast membership tests, and caches the result.
            get => arcs ?? (arcs = network.Where(a => ContainsIntersection(a.Begin) || ContainsIntersection(a.End)).ToList());
        }

        /// <summary>
        /// Replaces the cache directly; passing null makes the next Arcs access compute the list
        /// again.
        /// </summary>
        internal void SetArcs(List<Arc> componentArcs)
        {
            arcs = componentArcs;
        }

        /// <summary>
        /// The number of arcs in the component.
        /// </summary>
        public int Count { get => Arcs.Count; }

        public override BoundingBox GetBoundingBox()
        {
            BoundingBox bb = new BoundingBox();
            foreach (var intersection in Intersections)
            {
                bb.Add(intersection.Position);
            }
            return bb;
        }

        /// <summary>
        /// The display Color.
        /// </summary>
        public Color Color
        {
            get => color;
            set
            {
                color = value;
                OnPropertyChanged(nameof(Color));
            }
        }
    }
}
