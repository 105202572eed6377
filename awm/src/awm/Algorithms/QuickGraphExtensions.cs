using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Extensions;
using QuikGraph;

namespace zalnetec.awm.Algorithms
{
    /// <summary>
    /// Extension helpers over QuickGraph graphs; the copies share vertex and edge instances with
    /// the source graph, and several methods temporarily remove and re-add edges on the source, so
    /// the source must not be enumerated or modified concurrently.
    /// </summary>
    public static class QuickGraphExtensions
    {
        public static UndirectedGraph<TVertex, TEdge> CopyShallow<TVertex, TEdge>(this UndirectedGraph<TVertex, TEdge> graph) where TEdge : IEdge<TVertex>
        {
            var copy = new UndirectedGraph<TVertex, TEdge>(graph.AllowParallelEdges);

            // When the edge enumeration and EdgeCount agree, every edge can be bulk-added; a
            // mismatch means parallel duplicates of one edge instance exist and must be counted
            // out one by one.
            if (graph.EdgeCount == graph.Edges.Count())
            {
                copy.AddVerticesAndEdgeRange(graph.Edges);
            }
            else
            {
                var edgesCopy = new List<TEdge>(graph.Edges);
                copy.AddVertexRange(graph.Vertices);
                foreach (var edge in edgesCopy)
                {
                    List<TEdge> edgeCopies = new List<TEdge>();
                    // Each RemoveEdge call drops one occurrence of the same edge object, so the
                    // loop counts how many parallel duplicates the source holds; the source is
                    // restored right after.
                    while (graph.RemoveEdge(edge))
                    {
                        edgeCopies.Add(edge);
                    }

                    // Restores the removed occurrences so the source ends with the same edge
                    // multiplicity it started with.
                    graph.AddEdgeRange(edgeCopies);
                    copy.AddEdgeRange(edgeCopies);
                }
            }
            return copy;
        }


        /// <summary>
        /// Returns the first vertex found whose adjacent degree equals requiredDegree; on failure w
        /// is default(TVertex) and false is returned.
        /// </summary>
        public static bool tryGetVertexWithDegree<TVertex, TEdge>(this UndirectedGraph<TVertex, TEdge> G, int requiredDegree, out TVertex w) where TEdge : IEdge<TVertex>
        {
            w = default(TVertex);
            foreach (var v in G.Vertices)
            {
                if (G.AdjacentDegree(v) == requiredDegree)
                {
                    w = v;
                    return true;
                }
            }

            return false;
        }


        public static BidirectionalGraph<TVertex, TEdge> CopyShallow<TVertex, TEdge>(this BidirectionalGraph<TVertex, TEdge> graph) where TEdge : IEdge<TVertex>
        {
            var copy = new BidirectionalGraph<TVertex, TEdge>(graph.AllowParallelEdges);

            // Same duplicate-counting scheme as the undirected overload: remove, collect, restore,
            // then copy the collected occurrences.
            if (graph.EdgeCount == graph.Edges.Count())
            {
                copy.AddVerticesAndEdgeRange(graph.Edges);
            }
            else
            {
                var edgesCopy = new List<TEdge>(graph.Edges);
                copy.AddVertexRange(graph.Vertices);
                foreach (var edge in edgesCopy)
                {
                    List<TEdge> edgeCopies = new List<TEdge>();
                    while (graph.RemoveEdge(edge))
                    {
                        edgeCopies.Add(edge);
                    }

                    graph.AddEdgeRange(edgeCopies);
                    copy.AddEdgeRange(edgeCopies);
                }
            }
            return copy;
        }


        /// <summary>
        /// Detects parallel edges as equal edge objects among a vertex's adjacent edges; edges that
        /// are distinct objects between the same endpoints are not counted unless TEdge equality
        /// says so.
        /// </summary>
        public static bool ContainesMultipleEdges<TVertex, TEdge>(this UndirectedGraph<TVertex, TEdge> visitedGraph) where TEdge : IEdge<TVertex>
        {
            foreach (var v in visitedGraph.Vertices)
            {
                var neighborArcs = visitedGraph.AdjacentEdges(v).ToList();
                for (int i = 0; i < neighborArcs.Count - 1; i++)
                {
                    for (int j = i + 1; j < neighborArcs.Count; j++)
                    {
                        if (neighborArcs[i].Equals(neighborArcs[j])) { return true; }
                    }
                }
            }
            return false;
        }


        public static UndirectedGraph<TVertex, TEdge> CopyShallowAndExpandMultiEdges<TVertex, TEdge>(this UndirectedGraph<TVertex, TEdge> visitedGraph, EdgeFactory<TVertex, TEdge> edgeFactory, out Dictionary<TEdge, TEdge> mapping) where TEdge : IEdge<TVertex>
        {
            mapping = new Dictionary<TEdge, TEdge>();

            // Always allows parallel edges, because duplicated occurrences are replaced by
            // distinct factory edges between the same endpoints.
            var copy = new UndirectedGraph<TVertex, TEdge>(true);
            copy.AddVertexRange(visitedGraph.Vertices);

            if (visitedGraph.EdgeCount == visitedGraph.Edges.Count())
            {
                copy.AddEdgeRange(visitedGraph.Edges);
            }
            else
            {
                var edgesCopy = new List<TEdge>(visitedGraph.Edges);
                foreach (var edge in edgesCopy)
                {
                    List<TEdge> edgeCopies = new List<TEdge>();


                    // The first occurrence keeps the original edge; every further occurrence
                    // becomes a new factory edge, and mapping records new edge -> original so
                    // results on the copy can be traced back. Three occurrences of e give e plus
                    // two new edges and two mapping entries.
                    bool first = true;
                    while (visitedGraph.RemoveEdge(edge))
                    {
                        // add edge copy
                        edgeCopies.Add(edge);

                        // add edge to testgraph
                        if (first)
                        {
                            copy.AddEdge(edge);
                            first = false;
                        }
                        else
                        {
                            // create copy edge and add it to the graph
                            var copyEdge = edgeFactory(edge.Source, edge.Target);
                            copy.AddEdge(copyEdge);

                            // remember mapping copy edge -> edge
                            mapping.Add(copyEdge, edge);
                        }
                    }

                    // Puts every removed occurrence back so the caller's graph is unchanged.
                    visitedGraph.AddEdgeRange(edgeCopies);
                }
            }
            return copy;
        }


        /// <summary>
        /// Builds a directed graph from a symmetric undirected one: each endpoint is mapped to a
        /// vertex present in complementaryNodes[0] (directly or via complementaryNodes[1]), and the
        /// original directed edges between those vertices, in either direction, are taken from
        /// origGraph.
        /// </summary>
        public static BidirectionalGraph<TVertex, TEdge> ReverseTransformSymmetricToAssymmetric<TVertex, TEdge>(
            this UndirectedGraph<TVertex, TEdge> graph,
            Dictionary<TVertex, TVertex>[] complementaryNodes,
            IBidirectionalGraph<TVertex, TEdge> origGraph,
            EdgeFactory<TVertex, TEdge> edgeFactory,
            out Dictionary<TEdge, TEdge> mapping
        ) where TEdge : IEdge<TVertex>
        {
            mapping = new Dictionary<TEdge, TEdge>();
            BidirectionalGraph<TVertex, TEdge> g = new BidirectionalGraph<TVertex, TEdge>(true);

            // Nutze dies nur zu Visualisierung, da dadurch auf jeden Fall ALLE Knoten, auch die, die nicht an Kanten hängen, im Graph enthalten sind.
            g.AddVertexRange(origGraph.Vertices);

            var edgesCopy = new List<TEdge>(graph.Edges);
            foreach (var edge in edgesCopy)
            {
                // An endpoint absent from both dictionaries makes the indexer throw
                // KeyNotFoundException.
                var sourceComplementNode = complementaryNodes[0].ContainsKey(edge.Source) ? edge.Source : complementaryNodes[1][edge.Source];
                var targetComplementNode = complementaryNodes[0].ContainsKey(edge.Target) ? edge.Target : complementaryNodes[1][edge.Target];
                

                List<TEdge> edgeCopies = new List<TEdge>();

                bool first = true;
                while (graph.RemoveEdge(edge))
                {
                    // add edge copy
                    edgeCopies.Add(edge);

                    TEdge asymmetricEdgeForward;
                    TEdge asymmetricEdgeBackward;

                    // TryGetEdge leaves default(TEdge) when no edge exists in that direction; the
                    // checks below use that to skip the missing direction.
                    origGraph.TryGetEdge(sourceComplementNode, targetComplementNode, out asymmetricEdgeForward);
                    origGraph.TryGetEdge(targetComplementNode, sourceComplementNode, out asymmetricEdgeBackward);

                    // The first undirected occurrence reuses the original directed edges; further
                    // occurrences get new factory edges, recorded in mapping as new edge ->
                    // original directed edge.
                    if (first)
                    {
                        first = false;
                        if (!EqualityComparer<TEdge>.Default.Equals(asymmetricEdgeForward, default(TEdge)))
                        {
                            g.AddEdge(asymmetricEdgeForward);
                        }
                        if (!EqualityComparer<TEdge>.Default.Equals(asymmetricEdgeBackward, default(TEdge)))
                        {
                            g.AddEdge(asymmetricEdgeBackward);
                        }
                    }
                    else
                    {
                        if (!EqualityComparer<TEdge>.Default.Equals(asymmetricEdgeForward, default(TEdge)))
                        {
                            // create copy edge and add it to the graph
                            var copyEdge = edgeFactory(asymmetricEdgeForward.Source, asymmetricEdgeForward.Target);
                            g.AddEdge(copyEdge);

                            // remember mapping copy edge -> edge
                            mapping.Add(copyEdge, asymmetricEdgeForward);
                        }

                        if (!EqualityComparer<TEdge>.Default.Equals(asymmetricEdgeBackward, default(TEdge)))
                        {
                            // create copy edge and add it to the graph
                            var copyEdge = edgeFactory(asymmetricEdgeBackward.Source, asymmetricEdgeBackward.Target);
                            g.AddEdge(copyEdge);

                            // remember mapping copy edge -> edge
                            mapping.Add(copyEdge, asymmetricEdgeBackward);
                        }
                    }
                }


                // hier nur etwas in graph wiederherstellen (ndoe::edge mit edgeCopies)
                graph.AddEdgeRange(edgeCopies);
            }
            return g;
        }


        /// <summary>
        /// Erstellt eine flache Kopie des Graphen 'graph', gibt aber als Kopie immer einen BidirectionalGraph zurück
        /// </summary>
        public static BidirectionalGraph<TVertex, TEdge> CopyShallowToBidirectional<TVertex, TEdge>(this UndirectedGraph<TVertex, TEdge> graph) where TEdge : IEdge<TVertex>
        {
            var copy = new BidirectionalGraph<TVertex, TEdge>(graph.AllowParallelEdges);

            if (graph.EdgeCount == graph.Edges.Count())
            {
                copy.AddVerticesAndEdgeRange(graph.Edges);
            }
            else
            {
                var edgesCopy = new List<TEdge>(graph.Edges);
                copy.AddVertexRange(graph.Vertices);
                foreach (var edge in edgesCopy)
                {
                    List<TEdge> edgeCopies = new List<TEdge>();
                    while (graph.RemoveEdge(edge))
                    {
                        edgeCopies.Add(edge);
                    }

                    graph.AddEdgeRange(edgeCopies);
                    copy.AddEdgeRange(edgeCopies);
                }
            }
            return copy;
        }

        /// <summary>
        /// Entfernt alle Kanten 'edges' aus dem Graph 'graph'
        /// </summary>
        public static void RemoveEdgeRange<TVertex, TEdge>(this BidirectionalGraph<TVertex, TEdge> graph, IEnumerable<TEdge> edges) where TEdge : IEdge<TVertex>
        {
            foreach (var edge in edges)
            {
                graph.RemoveEdge(edge);
            }
        }


        /// <summary>
        /// Erstellt aus einem Multigraph einen Graph, indem parallele Kanten durch Einfügen eines Knoten getrennt werden.
        /// </summary>
        /// <param name="visitedGraph">Der zu kopierende Graph</param>
        /// <param name="vertexFactory">Funktion zum Erstellen eines neuen Knoten</param>
        public static BidirectionalGraph<TVertex, TEdge> CreateSimpleGraphFromMultiGraph<TVertex, TEdge>(this BidirectionalGraph<TVertex, TEdge> visitedGraph, VertexFactory<TVertex> vertexFactory, EdgeFactory<TVertex, TEdge> edgeFactory) where TEdge : IEdge<TVertex>
        {
            // Allows parallel edges by default; each group of parallel edges is split through a
            // new vertex per edge, so the result has no parallel edges.
            BidirectionalGraph<TVertex, TEdge> copy = new BidirectionalGraph<TVertex, TEdge>();

            copy.AddVertexRange(visitedGraph.Vertices);

            HashSet<TEdge> usedEdges = new HashSet<TEdge>();

            foreach (var edge in visitedGraph.Edges)
            {
                if (!usedEdges.Contains(edge))
                {
                    // The whole group of edges between the same source and target is handled once,
                    // on the first edge met; usedEdges skips the rest of the group.
                    if (visitedGraph.TryGetEdges(edge.Source, edge.Target, out var parallelEdges))
                    {
                        var list = parallelEdges.ToList();

                        usedEdges.AddRange(list);

                        // Es gibt neben edge noch mindestens eine parallele Kante innerhalb des Graphen visitedGraph
                        if (list.Count > 1)
                        {
                            // Füge nun einen KlickKnoten (reiner virtueller Knoten für die Routenplanung) an der Stelle von "node" ein und verbinde beide Kanten mit dem Knoten. Macht der 'copy' Graphen kanonisch (nicht-mehrfache Kanten)

                            foreach (var parallelEdge in list)
                            {

                                // Each parallel edge A->B becomes A->V->B with its own new vertex
                                // V; two parallel edges give two new vertices and four edges.
                                var vertex = vertexFactory();

                                var A_VK = edgeFactory(parallelEdge.Source, vertex);
                                var VK_B = edgeFactory(vertex, parallelEdge.Target);

                                copy.AddVertex(vertex);
                                copy.AddEdge(A_VK);
                                copy.AddEdge(VK_B);
                            }

                        }
                        // Es gibt nur 1 Kante
                        else
                        {
                            // A single edge is re-created by the factory, so the copy never shares
                            // edge instances with visitedGraph here.
                            var copyEdge = edgeFactory(edge.Source, edge.Target);
                            copy.AddEdge(copyEdge);
                        }

                    }
                }
            }

            return copy;
        }


        /// <summary>
        /// Erstellt einen neuen Kopie des Graphen 'visitedGraph', wobei die Kantenrichtungen umgedreht sind.
        /// </summary>
        public static BidirectionalGraph<TVertex, TEdge> CreateReverseGraph<TVertex, TEdge>(this BidirectionalGraph<TVertex, TEdge> visitedGraph, EdgeFactory<TVertex, TEdge> edgeFactory) where TEdge : IEdge<TVertex>
        {
            BidirectionalGraph<TVertex, TEdge> copy = new BidirectionalGraph<TVertex, TEdge>();

            copy.AddVertexRange(visitedGraph.Vertices);

            var edgesCopy = new List<TEdge>(visitedGraph.Edges.Distinct());
            foreach (var edge in edgesCopy)
            {
                List<TEdge> edgeCopies = new List<TEdge>();

                // Each occurrence of a duplicated edge yields its own reversed factory edge, so
                // multiplicity is kept in the reverse graph.
                while (visitedGraph.RemoveEdge(edge))
                {
                    // add edge copy
                    edgeCopies.Add(edge);

                    // create copy edge and add it to the graph
                    var copyEdge = edgeFactory(edge.Target, edge.Source);
                    copy.AddEdge(copyEdge);
                }

                visitedGraph.AddEdgeRange(edgeCopies);
            }
            return copy;
        }

        /// <summary>
        /// Gibt alle Knoten im Graph 'visitedGraph' zurück, die das Praedikat 'predicate' nicht verletzen. D.h. der Knoten ist als Ergebnis des Aufzählers enthalten, wenn predicate(vertex) == true, wobei vertex der aktuelle Vertex im Aufzähler
        /// </summary>
        public static IEnumerable<TVertex> SelectVertices<TVertex, TEdge>(this BidirectionalGraph<TVertex, TEdge> visitedGraph, Predicate<TVertex> predicate) where TEdge : IEdge<TVertex>
        {
            return visitedGraph.Vertices.Where(v => predicate(v));
        }

        /// <summary>
        /// Gibt alle Kanten im Graph 'visitedGraph' zurück, die das Praedikat 'predicate' nicht verletzen. D.h. die Kante ist als Ergebnis des Aufzählers enthalten, wenn predicate(Edge) == true, wobei Edge die aktuelle Kante im Aufzähler
        /// </summary>
        public static IEnumerable<TEdge> SelectEdges<TVertex, TEdge>(this BidirectionalGraph<TVertex, TEdge> visitedGraph, Predicate<TEdge> predicate) where TEdge : IEdge<TVertex>
        {
            return visitedGraph.Edges.Where(e => predicate(e));
        }


        /// <summary>
        /// Gibt pro übergebener Kante 'edges' die parallele Kante mit dem kleinsten Wert (bzgl. 'keySelector') zurück, die nicht die übergebene Kante selbst ist.
        /// </summary>
        public static IEnumerable<TEdge> GetNexParallelEdges<TVertex, TEdge, TKey>(this BidirectionalGraph<TVertex, TEdge> visitedGraph, IEnumerable<TEdge> edges, Func<TEdge, TKey> keySelector) where TEdge : IEdge<TVertex>
        {
            List<TEdge> returnList = new List<TEdge>();

            foreach (var edge in edges)
            {
                if (visitedGraph.TryGetEdges(edge.Source, edge.Target, out IEnumerable<TEdge> parallelEdges))
                { 
                    // Adds default(TEdge) when the edge has no parallel partner other than itself,
                    // so the result may contain default entries.
                    returnList.Add(parallelEdges.OrderBy(keySelector).FirstOrDefault(arc => !edge.Equals(arc)));
                }
            }

            return returnList;
        }



        /// <summary>
        /// Gibt pro übergebenerr Kante 'edges' die parallele Kante mit dem min/max Wert (bzgl. 'keySelector' zurück. 
        /// </summary>
        public static IEnumerable<TEdge> GetFirstParallelEdges<TVertex, TEdge, TKey>(this BidirectionalGraph<TVertex, TEdge> visitedGraph, IEnumerable<TEdge> edges, Func<TEdge, TKey> keySelector) where TEdge : IEdge<TVertex>
        {
            List<TEdge> returnList = new List<TEdge>();

            foreach (var edge in edges)
                if (visitedGraph.TryGetEdges(edge.Source, edge.Target, out IEnumerable<TEdge> parallelEdges))
                {
                    parallelEdges = parallelEdges.OrderBy(keySelector);
                    // The minimum by keySelector; the edge passed in may itself be returned.
                    returnList.Add(parallelEdges.FirstOrDefault());
                }

            return returnList;
        }


        public static List<TEdge> GetPathAsEdgeList<TVertex, TEdge>(this BidirectionalGraph<TVertex, TEdge> visitedGraph, List<TVertex> path) where TEdge : IEdge<TVertex>
        {
            List<TEdge> returnList = new List<TEdge>();
            // Consecutive vertex pairs without a connecting edge are skipped silently, so the
            // result can be shorter than path.Count - 1.
            for (int i = 0; i < path.Count - 1; i++)
            {
                if (visitedGraph.TryGetEdge(path[i], path[i + 1], out TEdge edge))
                {
                    returnList.Add(edge);
                }
            }

            return returnList;
        }
    }
}
