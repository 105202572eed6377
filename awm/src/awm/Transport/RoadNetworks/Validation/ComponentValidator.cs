/*
 * Uses a Tarjan search to split the intersections into strongly connected components and, when
 * there is more than one, turns each component into a ComponentProblem. Implementation first
 * builds a lookup from intersection to problem. It then makes one pass over all arcs to hand each
 * problem its arcs, so the problems do not each scan the network. The component sets remain in
 * Components after validation, and the time taken to assign the arcs is logged.
 */
using zalnetec.awm.Algorithms.Networks.Components.Search;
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
    /// Checks whether the road network consists of a single strongly connected component.
    /// </summary>
    public class ComponentValidator : AbstractRoadNetworkValidator<ComponentProblem>
    {
        #region Properties
        /// <summary>
        /// Filled by Implementation with the latest Tarjan result; null until Validate has run.
        /// </summary>
        public List<HashSet<Intersection>> Components { get; private set; }
        #endregion
        public ComponentValidator(RoadNetwork network, bool useDisabledArcs) : base(network, useDisabledArcs, "Komponentenanalyse", "Das Streckennetz besteht aus einer Komponente")
        {
        }

        protected override IEnumerable<ComponentProblem> Implementation()
        {
            var problems = new List<ComponentProblem>();
            Components = GetStronglyConnectedComponents();
            // Zero or one component means no problems are produced.
            if (Components.Count <= 1)
            {
                return problems;
            }

            var sw = Stopwatch.StartNew();

            var intersectionToComponent = new Dictionary<awm.Transport.Intersections.Intersection, ComponentProblem>();
            var componentToArcs = new Dictionary<ComponentProblem, List<Arc>>();

            foreach (var component in Components)
            {
                var problem = new ComponentProblem(Network)
                {
                    Description = $"Die Komponente besteht aus {component.Count} Kreuzungen",
                    Intersections = component.ToList()
                };
                problems.Add(problem);
                componentToArcs[problem] = new List<Arc>();

                foreach (var intersection in component)
                {
                    intersectionToComponent[intersection] = problem;
                }
            }

            // Each arc goes to its begin intersection's component and, if its end lies in a
            // different component, to that one too, so an arc linking two components appears in
            // both lists. If Begin is null or unmapped, beginComponentProblem stays null and only
            // the end check applies.
            foreach (var arc in Network)
            {
                ComponentProblem beginComponentProblem = null;
                if (arc.Begin != null && intersectionToComponent.TryGetValue(arc.Begin, out beginComponentProblem))
                {
                    componentToArcs[beginComponentProblem].Add(arc);
                }
                if (arc.End != null && intersectionToComponent.TryGetValue(arc.End, out var endComponentProblem) && endComponentProblem != beginComponentProblem)
                {
                    componentToArcs[endComponentProblem].Add(arc);
                }
            }
            foreach (var problem in problems)
            {
                // Handing over these lists stops ComponentProblem.Arcs from scanning the whole
                // network once per component.
                problem.SetArcs(componentToArcs[problem]);
            }
            sw.Stop();

            this.GetLogger().InfoFormat("Die Streckenabschnitte von {0} Komponenten wurden in {1} ms zugeordnet", problems.Count, sw.ElapsedMilliseconds);
            return problems;
        }

        /// <summary>
        /// Checks whether the road network consists of exactly one strongly connected component.
        /// </summary>
        public bool HasOnlyOneComponent()
        {
            // Runs a fresh Tarjan search on every call and neither reads nor updates Components.
            return GetStronglyConnectedComponents().Count == 1;
        }

        /// <summary>
        /// Run the tarjan search strategy for detecting strongly connected components.
        /// </summary>
        /// <returns>Returns a list of sets storing the intersections of a component</returns>
        public List<HashSet<awm.Transport.Intersections.Intersection>> GetStronglyConnectedComponents()
        {
            var t = new Tarjan(Network, UseDisabledArcs);
            return t.GetStronglyConnectedComponents();
        }
    } 
}
