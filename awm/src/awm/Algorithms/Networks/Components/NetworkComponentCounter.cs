/*
 * Counts the components of a network with the strategy chosen in Algorithm. It uses either a
 * depth-first component search or Tarjan's strongly connected components, and returns only the
 * number of components found.
 */
using zalnetec.awm.Algorithms.Networks.Components.Search;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using System;

namespace zalnetec.awm.Algorithms.Networks.Components
{
    public class NetworkComponentCounter
    {
        public NetworkComponentCounter(NetworkComponentCounterAlgorithm algorithm)
        {
            Algorithm = algorithm;
        }

        public NetworkComponentCounterAlgorithm Algorithm { get; set; }

        public int CountComponents(Network network)
        {

            // Algorithm is read on every call, so changing the property between calls switches the
            // strategy.
            switch (Algorithm)
            {
                case NetworkComponentCounterAlgorithm.DepthFirstSearch:
                    DepthFirstComponentSearch search = new DepthFirstComponentSearch();
                    var componentsDepthFirst = search.GetComponents(network);

                    return componentsDepthFirst.Count;
                case NetworkComponentCounterAlgorithm.Tarjan:
                    Tarjan tarjanAlgorithm = new Tarjan(network, false);
                    return tarjanAlgorithm.GetStronglyConnectedComponents().Count;
                // Any enum value without a case ends here.
                default:
                    throw new NotSupportedException("Der Algorithmus " + Algorithm.ToString() + " wird nicht unterstützt!");
            }
        }
    }
}
