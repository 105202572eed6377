/*
 * Runs a separate depth-first search from every intersection that is a key of the connection
 * matrix. Each start whose search leaves some network intersections unvisited is reported,
 * together with those intersections. Adjacency lists are built once, from each arc's end, so the
 * total cost grows with the number of intersections times the size of the graph.
 */
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    /// <summary>
    /// Checks whether every intersection can reach all other intersections.
    /// </summary>
    public class FullConnectionValidator : AbstractRoadNetworkValidator<FullConnectionProblem>
    {


        public FullConnectionValidator(RoadNetwork network, bool useDisabledArcs) : base(network, useDisabledArcs, "Vollständigkeit", "Das Streckennetz ist vollständig verbunden")
        {
        }

        protected override IEnumerable<FullConnectionProblem> Implementation()
        {
            List<Problems.FullConnectionProblem> problems = new List<FullConnectionProblem>();
            var intersections = Network.GetIntersections(false);
            Dictionary<Intersection, List<Intersection>> adjacencies = new Dictionary<Intersection, List<Intersection>>();
            // The matrix is requested with UseDisabledArcs, so that flag decides which arcs become
            // adjacencies.
            var matrix = Network.GetConnectionsMatrix(UseDisabledArcs);
            foreach (var i in matrix.Keys)
            {
                adjacencies[i] = new List<Intersection>();
                foreach (var arc in matrix[i])
                {
                    adjacencies[i].Add(arc.End);
                }
            }

            foreach (var from in adjacencies.Keys)
            {
                // Starts as every intersection except the start. Each intersection popped from the
                // stack is removed, and whatever remains at the end is unreachable.
                var intersectionSet = new HashSet<Intersection>(intersections);
                intersectionSet.Remove(from);
                // The stack is seeded with the start's direct neighbours. searchSet mirrors what
                // is waiting on the stack, and result records the visited intersections.
                Stack<Intersection> stack = new Stack<Intersection>(adjacencies[from]);
                var searchSet = new HashSet<Intersection>(stack);
                HashSet<Intersection> result = new HashSet<Intersection>();
                result.Add(from);
                while (stack.Count > 0)
                {
                    Intersection current = stack.Pop();
                    searchSet.Remove(current);
                    foreach (var neighbor in adjacencies[current])
                    {
                        if (!result.Contains(neighbor) && !searchSet.Contains(current))
                        {
                            stack.Push(neighbor);
                            searchSet.Add(neighbor);
                        }
                    }
                    if (!result.Contains(current))
                    {
                        result.Add(current);
                    }
                    intersectionSet.Remove(current);
                }
                // Example: A and B are linked both ways and C is isolated. The search from A
                // visits B and leaves {C}, which gives one problem with one unreachable
                // intersection.
                if (intersectionSet.Count > 0)
                {
                    var problem = new FullConnectionProblem();
                    problem.From = from;
                    problem.Description = $"Es besteht keine Verbindung zwischen Kreuzung {from.Id} und {intersectionSet.Count} anderen Kreuzungen";
                    problem.UnreachableIntersections = intersectionSet.ToList();
                    problems.Add(problem);
                }
            }
            return problems;
        }
    }
}
