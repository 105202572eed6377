/*
 * Computes shortest paths between intersections of a Network by arc length in meters, keeping one
 * shared instance per network. The adjacency map is built lazily from the network's arcs, with
 * disabled arcs left out unless requested. It stays until the network raises ArcListChanged or
 * ArcChanged, which clears it along with all cached trees. A query builds a predecessor tree from
 * the source and walks it back from the target. Trees are cached per source only when asked, and
 * only if the adjacency map was not replaced during the build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Intersections;
using Zennetia.SyraLor;
using zalnetec.awm.Gis;

namespace zalnetec.awm.Algorithms.Routing
{
    public class Dijkstra : IShortestPath
	{
        private static Dictionary<Network,Dijkstra> instances = new Dictionary<Network,Dijkstra>();
        /// <summary>
        /// An existing instance is returned regardless of useDisabledArcs, so the flag matters only
        /// on the first call for a network.
        /// </summary>
        public static Dijkstra Instance(Network network, bool useDisabledArcs)
		{
            lock (instances)
            {
                if (!instances.ContainsKey(network))
                {
                    instances.Add(network, new Dijkstra(network, useDisabledArcs));
                }

                return instances[network];
            }
		}

		/// <summary>
		/// Replaces the registered instance, so later Instance calls return this one with the given
		/// flag.
		/// </summary>
		public static Dijkstra NewInstance(Network network, bool useDisabledArcs)
		{
            lock (instances)
            {
                instances.Remove(network);
                Dijkstra newInstance = new Dijkstra(network, useDisabledArcs);
                instances.Add(network, newInstance);
                return newInstance;
            }
		}


        Network network;
        bool useDisabledArcs = false;
        /// <summary>
        /// Null means the map is not built yet. Clear resets it to null so the next query rebuilds
        /// it.
        /// </summary>
        Dictionary<Intersection, List<Arc>> connections = null;
        // von - nach - kante
        IDictionary<Intersection, IDictionary<Intersection, Arc>> cachedTrees = new Dictionary<Intersection, IDictionary<Intersection, Arc>>();
		
		private Dijkstra(Network network, bool useDisabledArcs)
		{
			this.network = network;
            this.useDisabledArcs = useDisabledArcs;
            // Any change to the network drops the map and the trees, because both depend on the
            // arc set and arc lengths.
            this.network.ArcListChanged += (sender, args) => Clear();
            this.network.ArcChanged += (sender, arc) => Clear();
		}

		/// <summary>
		/// A linear scan over the open set, so each step costs O(n). The list must not be empty,
		/// since First throws on an empty list. If every distance is infinite, the first element is
		/// returned.
		/// </summary>
		private Intersection GetNearestNode(IDictionary<Intersection, double> distances, IReadOnlyCollection<Intersection> list)
		{
			double min = double.PositiveInfinity;
			Intersection result = list.First();

            foreach (Intersection intersection in list)
			{
                if (distances[intersection] < min)
				{
                    min = distances[intersection];
                    result = intersection;
				}
			}

			return result;
		}

		/// <summary>
		/// An intersection not seen yet is recorded as infinitely far, so distances grows as a side
		/// effect of lookups.
		/// </summary>
		private double GetDistance(IDictionary<Intersection, double> distances, Intersection to)
		{
			if (!distances.ContainsKey(to))
			{
                distances.Add(to, double.PositiveInfinity);
			}

			return distances[to];
		}

        /// <summary>
        /// Follows predecessor arcs from the target back to an intersection that has none. For
        /// example, with tree {B: A→B, C: B→C} and to = C, it inserts B→C, moves to B, inserts A→B
        /// and stops at A, giving [A→B, B→C]. An unreachable target yields an empty list.
        /// </summary>
        private IList<Arc> GetShortestPathTo(IDictionary<Intersection, Arc> tree, Intersection to)
		{
			List<Arc> path = new List<Arc>();

			while(tree.ContainsKey(to))
			{
                path.Insert(0, tree[to]);
                to = tree[to].Begin;
            }

			return path;
		}

		/// <summary>
		/// An intersection without outgoing arcs has no key and is treated as having no neighbours.
		/// </summary>
		private static List<Arc> GetConnections(Dictionary<Intersection, List<Arc>> connections, Intersection from)
		{
			if(connections.ContainsKey(from))
			{
				return connections[from];
			}

			return new List<Arc>();
		}

        /// <summary>
        /// Die Matrix gibt für jeden Start-Knoten mit jeder weiteren Verbindung-Kante alle Ziel-Knoten an.
        /// Damit können alle kürzesten Wege der Netzwerkes vorbereitet gespeichert werden (kann ggfs. auch
        /// lange dauern).
        /// </summary>
        public Dictionary<Intersection, List<Arc>> ConnectionMatrix
        {
            get
            {
                lock (this)
                {
                    InitializeConnections(useDisabledArcs);
                    // The copy protects the internal map from added or removed keys, but the arc
                    // lists inside are the same List instances.
                    return new Dictionary<Intersection, List<Arc>>(connections);
                }
            }
        }

        /// <summary>
        /// Synchronized on an instance method locks on this, matching the lock(this) blocks of the
        /// callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void InitializeConnections(bool useDisabledArc)
        {
            if (connections == null)
            {
                IEnumerable<Arc> connectionSource = network.ToList();
                if (!useDisabledArc)
                {
                    connectionSource = connectionSource.Where(a => !a.IsDisabled);
                }
                connections = RoadNetworkHelper.GetConnectionsMatrix(connectionSource, false);
            }
        }   

        /// <summary>
        /// Runs the search without a destination, so the whole reachable tree is built.
        /// </summary>
        private IDictionary<Intersection, Arc> BuildMinimalSpanningTree(Intersection from, bool cacheTree)
        {
            return BuildMinimalSpanningTree(from, null, cacheTree);
        }

        /// <summary>
        /// Classic Dijkstra. openNodes holds the open frontier and settledNodes the settled
        /// nodes. A cached tree for from is returned as is, without copying.
        /// </summary>
        private IDictionary<Intersection, Arc> BuildMinimalSpanningTree(Intersection from, Intersection destination, bool cacheTree)
        {
            lock (cachedTrees)
            {
                // A cached tree is handed out directly, whereas a freshly built one is returned as
                // a copy.
                if (cachedTrees.ContainsKey(from))
                    return cachedTrees[from];
            }

            Dictionary<Intersection, List<Arc>> currentConnections;
            lock (this)
            {
                InitializeConnections(this.useDisabledArcs);
                // Keeping a local reference means a concurrent Clear, which sets the field to
                // null, does not disturb this run.
                currentConnections = connections;
            }

            HashSet<Intersection> openNodes = new HashSet<Intersection>();
            HashSet<Intersection> settledNodes = new HashSet<Intersection>();
            Dictionary<Intersection, double> distances = new Dictionary<Intersection, double>();
            IDictionary<Intersection, Arc> routes = new Dictionary<Intersection, Arc>();


            openNodes.Add(from);
            distances[from] = 0;

            while (openNodes.Count > 0)
            {
                Intersection work = GetNearestNode(distances, openNodes);
                double distance = GetDistance(distances, work);
                // Stops once only unreachable intersections remain open.
                if (distance == double.PositiveInfinity)
                {
                    break;
                }
                openNodes.Remove(work);
                settledNodes.Add(work);

                // Early exit leaves a partial tree, which is why only uncached builds pass a
                // destination.
                if (work == destination)
                    break;

                foreach (Arc connection in GetConnections(currentConnections, work))
                {
                    double candidate = distance + connection.GetLength(DistanceUnit.METERS, false);
                    // Settled intersections are also relaxed, but with non-negative lengths their
                    // distance never drops, so their route stays unchanged.
                    if (!settledNodes.Contains(connection.End) && !openNodes.Contains(connection.End))
                    {
                        openNodes.Add(connection.End);
                    }
                    if (candidate < GetDistance(distances, connection.End))
                    {
                        distances[connection.End] = candidate;
                        routes[connection.End] = connection;
                    }
                }
            }

            if (cacheTree)
            {
                lock (this)
                {
                    // If Clear ran during the build, connections no longer matches the captured
                    // map and the tree would describe an outdated network, so it is not cached.
                    if (connections == currentConnections)
                    {
                        lock (cachedTrees)
                        {
                            cachedTrees[from] = routes;
                        }
                    }
                }
            }

            openNodes.Clear();
            settledNodes.Clear();
            openNodes = null;
            settledNodes = null;

            // The copy keeps changes made by callers from reaching the cached tree.
            return new Dictionary<Intersection, Arc>(routes);
        }

        /// <summary>
        /// The tree must be rooted at from. Because the source has no predecessor entry, an empty
        /// path for distinct endpoints means to was not reached.
        /// </summary>
        public IList<Arc> Get(Intersection from, Intersection to, IDictionary<Intersection, Arc> minimalSpanningTree)
        {
            if (from == to)
            {
                return new List<Arc>();
            }

            IList<Arc>  path = GetShortestPathTo(minimalSpanningTree, to);

            if (path.Count == 0 && from != to)
            {
                throw new PathNotFoundException(from, to);
            }

            return path;
        }

        public IList<Arc> Get(Intersection from, Intersection to)
        {
            return Get(from, to, false);
        }

        /// <summary>
        /// A cached tree for from is used first. Otherwise cache = true builds and stores a full
        /// tree, while false builds a throwaway tree that stops at to.
        /// </summary>
        public IList<Arc> Get(Intersection from, Intersection to, bool cache)
        {
            if (from == to)
            {
                return new List<Arc>();
            }

            IDictionary<Intersection, Arc> minimalSpanningTree = null;
            lock (cachedTrees)
            {
                cachedTrees.TryGetValue(from, out minimalSpanningTree);
            }
            if (minimalSpanningTree == null)
            {
                minimalSpanningTree = cache ? BuildMinimalSpanningTree(from, true) : BuildMinimalSpanningTree(from, to, false);
            }

            return Get(from, to, minimalSpanningTree);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Clear()
        {
            connections = null;
            lock (cachedTrees)
            {
                cachedTrees.Clear();
            }
        }

        /// <summary>
        /// Sucht aus einer Liste von Zielen den am kürzesten entfernten Ziel-Intersection heraus.
        /// </summary>
        /// <param name="from">Der Startpunkt der Suche</param>
        /// <param name="destinations">Alle möglichen Ziele</param>
        /// <param name="bestDestination">Der am kürzesten entfernte Ziel-Intersection</param>
        public IList<Arc> GetShortest(Intersection from, IEnumerable<Intersection> destinations, out Intersection bestDestination)
        {
            IList<Arc> bestPath = null;
            // Because of <= , the later destination wins among equal lengths. No destinations
            // gives a null path and a null bestDestination. An unreachable destination makes Get
            // throw, which ends the search.
            double minLength = double.MaxValue;
            bestDestination = null;
            foreach (Intersection to in destinations)
            {
                IList<Arc> arcs = Get(from, to);
                double length = arcs.Length();

                if (length <= minLength)
                {
                    bestPath = arcs;
                    bestDestination = to;
                    minLength = length;
                }
            }
            return bestPath;
        }
    }
}
