/*
 * Splits a network into groups of arcs with a recursive depth-first search that follows outgoing
 * arcs only. Each search starts from the first still unvisited intersection. Every arc it walks,
 * plus each arc leading to an already visited intersection, goes into the current group. Visited
 * intersections move from the open list to the closed list, and both lists persist across
 * searches.
 */
using zalnetec.awm.Algorithms.Neighbourhood;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Validation;
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Algorithms.Networks.Components.Search
{
    public class DepthFirstComponentSearch : Verbose
    {
        #region public methods
        public IList<IList<Arc>> GetComponents(Network network)
        {
            if (network == null)
            {
                throw new Exception("Sie müssen ein Streckennetz angeben");
            }

            var intersections = network.GetIntersections(false);
            IList<Intersection> openList = new List<Intersection>();
            IList<Intersection> closeList = new List<Intersection>();
            IList<Arc> currentComponent = new List<Arc>();
            IList<IList<Arc>> components = new List<IList<Arc>>();

            foreach(Intersection intersection in intersections)
            {
                openList.Add(intersection);
            }

            // Each pass removes at least its start intersection from openList, so the loop ends. A
            // start with no outgoing arcs yields an empty group, which is not recorded.
            while (openList.Count > 0)
            {
                DepthFirstSearch(openList[0], null, network.ToList(), openList, closeList, currentComponent);
                if (currentComponent.Count > 0)
                {
                    // Copied because currentComponent is cleared and reused for the next search.
                    components.Add(new List<Arc>(currentComponent));
                }
                currentComponent.Clear();
            }
            return components;
        }

        public void DoClusterComponentSearch(Network network)
        {
            // Runs on a new thread and returns at once; the component count arrives as a string
            // through OnFinished.
            new System.Threading.Thread(() =>
            {
                var components = GetComponents(network);

                OnFinished(components.Count.ToString());
            }).Start();
            
        }
        #endregion


        #region private methods
        private void DepthFirstSearch(Intersection intersection, Arc edge, IReadOnlyCollection<Arc> allEdges, IList<Intersection> openList, IList<Intersection> closeList, IList<Arc> component)
        {
            closeList.Add(intersection);
            openList.Remove(intersection);
            if (edge != null)
            {
                component.Add(edge);
            }

            var neighbourSearch = new NeighbourhoodSearch();
            // Neighbours come from NeighbourhoodSearch, so only one arc per end intersection is
            // followed. Recursion depth grows with the longest chain of newly reached
            // intersections.
            foreach(var reachableIntersection in neighbourSearch.GetReachableIntersections(allEdges, intersection))
            {
                if(!closeList.Contains(reachableIntersection.Key))
                {
                    DepthFirstSearch(reachableIntersection.Key, reachableIntersection.Value, allEdges, openList, closeList, component);
                }
                else
                {
                    component.Add(reachableIntersection.Value);
                }
            }
            
        }
        #endregion
    }
}
