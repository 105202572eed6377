using System.Collections.Generic;
using System.Linq;

namespace Zalnetec.Overpass
{
    /// <summary>Provides methods to find intersections between OpenStreetMap elements.</summary>
    public static class OverpassIntersectionFinder
    {
        /// <summary>Find intersections between ways.</summary>
        /// <param name="elements">List of elements, between which to find intersections.</param>
        /// <returns>The coordinates, by node id, of every node that occurs more than once and of the first and last node of each way.</returns>
        /// <remarks>The algorithm is not optimized for performance and should be used with care. </remarks>
        public static Dictionary<ulong, OverpassApiQueryResult.ElementCoordinates> FindIntersections(List<OverpassApiQueryResult.Element> elements)
        {
            // Pairs each node id with its coordinates by index; Zip stops at the shorter list.
            // This keeps nodes seen more than once, in one way or across ways.
            var repeatedNodeCoordinates = from element in elements
                                                   from node in element.NodeIds.Zip(element.NodeCoordinates, (nodeId, nodeCoordinates) => (nodeId, nodeCoordinates))
                                                   group node by node.nodeId into nodeGroup
                                                   where nodeGroup.Count() > 1
                                                   select nodeGroup.First();

            // Throws if any element lacks NodeIds or NodeCoordinates, or has them empty. A
            // single-node way yields its node twice.
            var firstAndLastNodeWithCoordinates = from element in elements
                                                  from node in new List<(ulong, OverpassApiQueryResult.ElementCoordinates)>() { (element.NodeIds.First(), element.NodeCoordinates.First()), (element.NodeIds.Last(), element.NodeCoordinates.Last()) }                                                   
                                                  select node;

            // Regrouping by id drops duplicates between both sets; the first coordinates seen for
            // an id win.
            return repeatedNodeCoordinates
                .Concat(firstAndLastNodeWithCoordinates)
                .GroupBy(node => node.Item1)
                .ToDictionary(nodeGroup => nodeGroup.Key, nodeGroup => nodeGroup.First().Item2);
        }
    }
}
