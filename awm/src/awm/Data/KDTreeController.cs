using zalnetec.awm.Gis;
using zalnetec.awm.Syralor;
using zalnetec.awm.Transport;
using System;
using System.Collections.Generic;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System.Runtime.CompilerServices;

namespace zalnetec.awm.Data
{
    /// <summary>
    /// Liefert jeweils einen KDTree für die angeforderten Daten.
    /// </summary>
    public class KDTreeController
    {
        /// <summary>
        /// Single shared instance. All callers share the caches below, and only GetNodeTree takes a
        /// lock (on this instance); the other methods run without one.
        /// </summary>
        public static KDTreeController Instance
        {
            get
            {
                return instance;
            }
        }

        private Dictionary<Network, KDTree<Node>> networkTrees = new Dictionary<Network, KDTree<Node>>();
        private Dictionary<Network, KDTree<Intersection>> intersectionTrees = new Dictionary<Network, KDTree<Intersection>>();
        /// <summary>
        /// GetTree's cache holds one tree per element type, together with the objects it was built
        /// from (treeObjects). A cached call gets it back only when it passes those same objects;
        /// other objects replace it with a new tree.
        /// </summary>
        private Dictionary<Type, object> trees = new Dictionary<Type, object>();
        private Dictionary<Type, object> treeObjects = new Dictionary<Type, object>();
        private static KDTreeController instance = new KDTreeController();

        private KDTreeController()
        {

        }

        /// <summary>
        /// Sucht in der Region um den Suchpunkt den Nachbarn, der zum Punkt am nächsten ist.
        /// </summary>
        /// <param name="searchLocation">Punkt, zu dem der Suchpunkt gesucht wird.</param>
        /// <param name="inNetwork">Netzwerk, in dem gesucht wird.</param>
        /// <param name="searchRadius">Radius für die Suche des Nachbarn. Der Nachbar liegt immer innerhalb des Radius um den Suchpunkt.</param>
        /// <param name="cropSearchRegion">Wenn true wird das Netzwerk auf einen Bereich von searchRdaius*2 beschränkt, sodass die Suchzeit verkürzt wird.</param>
        public Node GetNearestNodeNeighbor(Zennetia.SyraLor.LatLon searchLocation, Network inNetwork, double searchRadius, bool cropSearchRegion)
        {
            // Cropping first keeps only the arcs whose bounding box touches the search area, so
            // the node tree is built from far fewer nodes.
            if (cropSearchRegion)
            {
                // alle Arcs im Radius um searchLocation*2 holen und den Suchtree darauf einschränken
                Zennetia.SyraLor.BoundingBox searchArea = searchLocation.CreateBoundingBox(searchRadius, searchRadius);
                List<Arc> arcs = new List<Arc>();

                foreach (Arc arc in inNetwork)
                {
                    if (arc.GetBoundingBox().Intersects(searchArea))
                        arcs.Add(arc);
                }

                // The search then runs on a new network made of just those arcs. Its tree is built
                // apart and not cached, so it stays apart from the tree of the full network.
                inNetwork = new RoadNetwork();
                inNetwork.Add(arcs);
            }

            KDTree<Node> tree;
            if (cropSearchRegion)
            {
                List<Node> nodes = new List<Node>();
                foreach (Arc arc in inNetwork)
                    nodes.AddRange(arc.Nodes);
                tree = GetTree(nodes);
            }
            else
                tree = this.GetNodeTree(inNetwork);
            // FindInRange narrows the tree to candidates inside the radius, and GetNearestPoint
            // picks the closest of those.
            return GisExtensions.GetNearestPoint(searchLocation, tree.FindInRange(searchLocation, searchRadius, true), searchRadius);
        }

        /// <summary>
        /// Sucht in der Region um den Suchpunkt den Nachbarn, der zum Punkt am nächsten ist.
        /// </summary>
        /// <param name="searchLocation">Punkt, zu dem der Suchpunkt gesucht wird.</param>
        /// <param name="inNetwork">Netzwerk, in dem gesucht wird.</param>
        /// <param name="searchRadius">Radius für die Suche des Nachbarn. Der Nachbar liegt immer innerhalb des Radius um den Suchpunkt.</param>
        public Intersection GetNearestIntersectionNeighbour(Zennetia.SyraLor.LatLon searchLocation, Network inNetwork, double searchRadius)
        {

            KDTree<Intersection> tree = this.GetIntersectionTree(inNetwork);
            return GisExtensions.GetNearestPoint(searchLocation, tree.FindInRange(searchLocation, searchRadius, true), searchRadius);
        }

        /// <summary>
        /// Sucht in der Region um den Suchpunkt den Nachbarn, der zum Punkt am nächsten ist.
        /// </summary>
        /// <param name="searchLocation">Punkt, zu dem der Suchpunkt gesucht wird.</param>
        /// <param name="searchRadius">Radius für die Suche des Nachbarn. Der Nachbar liegt immer innerhalb des Radius um den Suchpunkt.</param>
        /// <param name="candidates">Objekte, unter denen gesucht wird.</param>
        public T GetNearestNeighbour<T>(Zennetia.SyraLor.LatLon searchLocation, double searchRadius, IEnumerable<T> candidates)
            where T : PointObject
        {
            // This tree is cached by type and reused while the same candidates are passed.
            KDTree<T> tree = this.GetTree(candidates, true);
            return GisExtensions.GetNearestPoint(searchLocation, tree.FindInRange(searchLocation, searchRadius, true), searchRadius);
        }


        /// <summary>
        /// Ermittelt die Nachbarn eines Punktes in einem gegebenem Suchradius.
        /// <br />
        /// Erstellt den zum Suchen benötigten Baum selbst.
        /// </summary>
        /// <param name="searchLocation">Punkt, zu dem der Suchpunkt gesucht wird.</param>
        /// <param name="searchRadius">Radius für die Suche des Nachbarn. Der Nachbar liegt immer innerhalb des Radius um den Suchpunkt.</param>
        /// <param name="candidates">Punkte, unter denen gesucht wird.</param>
        public List<T> GetNearestNeighbours<T>(Zennetia.SyraLor.LatLon searchLocation, double searchRadius, IEnumerable<T> candidates)
            where T : PointObject
        {
            double outDist = 0;
            // This tree is not cached and is rebuilt from the candidates on every call. The
            // distance returned through outDist is discarded.
            KDTree<T> tree = this.GetTree(candidates, false);
            return GisExtensions.GetNearestPoints(searchLocation, tree.FindInRange(searchLocation, searchRadius, true), searchRadius, out outDist);
        }

        /// <summary>
        /// Sucht in der Region um den Suchpunkt den Nachbarn, der zum Punkt am nächsten ist.
        /// </summary>
        /// <param name="searchLocation">Punkt, zu dem der Suchpunkt gesucht wird.</param>
        /// <param name="searchRadius">Radius für die Suche des Nachbarn. Der Nachbar liegt immer innerhalb des Radius um den Suchpunkt.</param>
        /// <param name="tree">Baum, der durchsucht wird.</param>
        public T GetNearestNeighbour<T>(Zennetia.SyraLor.LatLon searchLocation, double searchRadius, KDTree<T> tree)
            where T : PointObject
        {
            // Searches the caller's tree as it is, with no cache lookup.
            return GisExtensions.GetNearestPoint(searchLocation, tree.FindInRange(searchLocation, searchRadius, true), searchRadius);
        }

        /// <summary>
        /// Erstellt aus allen gegebenen Objekten einen KDTree.
        /// </summary>
        /// <param name="cache">Wenn true wird dieser Tree gespeichert und beim nächsten Aufruf mit denselben Objekten wiederverwendet.</param>
        public KDTree<T> GetTree<T>(IEnumerable<T> objects, bool cache = false)
            where T : PointObject
        {
            KDTree<T> tree = null;
            if (cache)
            {
                // Im Falle einer Cachenutzung wird ggf. ein neuer Baum erstellt und hinzugefügt
                if (!trees.ContainsKey(typeof(T)) || treeObjects[typeof(T)] != objects)
                {
                    // Built on the first cached call for T and again whenever other objects are
                    // passed. Calls with the same objects reuse it.
                    tree = KDTree<T>.Construct(objects);
                    trees[typeof(T)] = tree;
                    treeObjects[typeof(T)] = objects;
                }
                else
                {
                    tree = (KDTree<T>)trees[typeof(T)];
                }
            }
            else
                tree = KDTree<T>.Construct(objects);

            return tree;
        }

        /// <summary>
        /// Holt für das gegebene Netzwerk den Intersection-KDTree
        /// </summary>
        public KDTree<Intersection> GetIntersectionTree(Network network)
        {
            // Each intersection maps to the set of arcs ending at it. This works as a reference
            // count: an intersection leaves the tree only when its last arc is removed.
            if (!intersectionTrees.ContainsKey(network))
            {
                // Intersections in der Menge überlappen sich mehrfach, wenn mehrere Arcs an diesen enden
                // => ein Objekt wird öfter in das Dictionary eingefügt
                Dictionary<Intersection, HashSet<Arc>> intersections = new Dictionary<Intersection, HashSet<Arc>>();
                foreach (Arc arc in network)
                {
                    if (!intersections.ContainsKey(arc.Begin))
                        intersections.Add(arc.Begin, new HashSet<Arc>());

                    if (!intersections.ContainsKey(arc.End))
                        intersections.Add(arc.End, new HashSet<Arc>());

                    intersections[arc.Begin].Add(arc);
                    intersections[arc.End].Add(arc);
                }

                // These handlers keep the arc map and the cached tree in step with the network,
                // instead of rebuilding the tree.
                network.ArcsRemoved += (s2, removedArcs) =>
                    {
                        foreach (Arc arc in removedArcs)
                            ArcRemovedEventIntersectionTree(network, intersections, arc);
                    };

                network.ArcAdded += (s3, addedArc) =>
                    {
                        ArcAddedEventIntersectionTree(network, intersections, addedArc);
                    };

                network.ArcsAdded += (s4, addedArcs) =>
                    {
                        foreach (Arc arc in addedArcs)
                            ArcAddedEventIntersectionTree(network, intersections, arc);
                    };

                // Removing and re-adding both ends moves them to where their changed position
                // belongs in the tree. The arc map is left as it is.
                network.ArcChanged += (sender, changedArc) =>
                    {
                        intersectionTrees[network].Remove(changedArc.Begin);
                        intersectionTrees[network].Remove(changedArc.End);
                        intersectionTrees[network].Add(changedArc.Begin);
                        intersectionTrees[network].Add(changedArc.End);
                    };

                // The handlers above index intersectionTrees[network], so this entry has to stay
                // for as long as the network can raise events.
                intersectionTrees.Add(network, GetTree(intersections.Keys));
            }

            return intersectionTrees[network];
        }

        /// <summary>
        /// An intersection is inserted into the tree only when its first arc arrives. Later arcs
        /// only join its set, so an intersection is never inserted twice.
        /// </summary>
        private void ArcAddedEventIntersectionTree(Network network, Dictionary<Intersection, HashSet<Arc>> intersections, Arc addedArc)
        {
            if (!intersections.ContainsKey(addedArc.Begin))
            {
                intersections.Add(addedArc.Begin, new HashSet<Arc>());
                intersectionTrees[network].Add(addedArc.Begin);
            }

            intersections[addedArc.Begin].Add(addedArc);

            if (!intersections.ContainsKey(addedArc.End))
            {
                intersections.Add(addedArc.End, new HashSet<Arc>());
                intersectionTrees[network].Add(addedArc.End);
            }

            intersections[addedArc.End].Add(addedArc);
        }

        /// <summary>
        /// Both ends must already be in the map, otherwise the indexer throws KeyNotFoundException.
        /// An end is dropped from the tree only once no arc ends there.
        /// </summary>
        private void ArcRemovedEventIntersectionTree(Network network, Dictionary<Intersection, HashSet<Arc>> intersections, Arc removedArc)
        {
            intersections[removedArc.Begin].Remove(removedArc);
            if (intersections[removedArc.Begin].Count <= 0)
            {
                intersections.Remove(removedArc.Begin);
                intersectionTrees[network].Remove(removedArc.Begin);
            }

            intersections[removedArc.End].Remove(removedArc);
            if (intersections[removedArc.End].Count <= 0)
            {
                intersections.Remove(removedArc.End);
                intersectionTrees[network].Remove(removedArc.End);
            }
        }

        /// <summary>
        /// Holt für das gegebene Netzwerk den Node-KDTree
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public KDTree<Node> GetNodeTree(Network network)
        {
            // Synchronized locks on this instance, so only one build or lookup of a node tree runs
            // at a time.
            if (!networkTrees.ContainsKey(network))
            {
                // erste Arcs abholen
                List<Node> nodes = new List<Node>();
                // A node shared by several arcs is added once for each arc that lists it.
                foreach (Arc arc in network)
                    nodes.AddRange(arc.Nodes);

                // Any change to the arcs drops the cached tree rather than patching it. The next
                // call rebuilds it from all arcs and subscribes these handlers again.
                network.ArcsRemoved += (s3, removedArcs) =>
                    {
                        networkTrees.Remove(network);
                    };

                network.ArcAdded += (s4, addedArc) =>
                    {
                        networkTrees.Remove(network);
                    };

                network.ArcsAdded += (s5, addedArcs) =>
                    {
                        networkTrees.Remove(network);
                    };

                network.ArcChanged += (sender, changedArc) =>
                    {
                        networkTrees.Remove(network);
                    };

                networkTrees.Add(network, GetTree(nodes));
            }

            return networkTrees[network];
        }
    }
}
