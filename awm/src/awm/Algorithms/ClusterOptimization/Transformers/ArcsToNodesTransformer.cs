
/*
 * Turns a cluster's arcs and the surrounding road network into graphs for an asymmetric tour
 * search, then turns a finished tour back into an ArcRoute. TransformToInstanceGraph builds one
 * vertex per intersection and one edge per arc, and it closes the tour with fake start and end
 * vertices. TransformToStreetDistanceDirectedGraph splits every edge into oriented copies linked
 * by turn-cost edges. TransformToATSPGraph swaps each demand edge for a small node gadget and
 * returns the zigzag tuples. An AddExternalEdges variant then fills the remaining node pairs with
 * shortest-path costs. A TransformATSPNodesInInstanceGraphEdges variant and
 * TransformEdgesToAnArcRoute decode the node order, so the same graphs and tuple list must be
 * passed through every step.
 */
using zalnetec.awm.Algorithms.ClusterOptimization.Routing;
using zalnetec.awm.Algorithms.ClusterOptimization.Structures;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;

using Zalnetec.Library;

using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.Observers;
using QuikGraph.Algorithms.ShortestPath;


using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Algorithms.ClusterOptimization.Transformers
{
    /// <summary>
    /// Each transform builds and returns a new graph, but the AddExternalEdges variants add edges
    /// to the ATSP graph they are given. An ATSP graph should therefore be completed only once, and
    /// before any tour over it is decoded.
    /// </summary>
    public class ArcsToNodesTransformer
    {
        private ClusterOptimizationTask problemData;

        /// <summary>
        /// These NodeID values mark the two extra vertices added by TransformToInstanceGraph. The
        /// external-edge methods compare every referenced NodeID against both of them, so an
        /// intersection whose Id equals one of these values would be treated as fake and get the
        /// surcharge.
        /// </summary>
        public const int FAKE_START_NODE_ID = -1;
        public const int FAKE_END_NODE_ID = -2;
        /// <summary>
        /// The turn defaults are read only while turn edges are built in
        /// TransformToStreetDistanceDirectedGraph. Changing them after that graph exists has no
        /// effect on it.
        /// </summary>
        public double DefaultUTurnCosts { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays 0 unless the caller assigns it. A left
        /// turn with a non-positive connection cost is then free.
        /// </summary>
        public double DefaultLeftTurnCosts { get; set; }
        /// <summary>
        /// Like the left-turn default, this stays 0 unless the caller assigns it.
        /// </summary>
        public double DefaultRightTurnCosts { get; set; }
        /// <summary>
        /// Used whenever a connection attribute carries Int32.MaxValue as its cost, so a forbidden
        /// turn becomes a large finite cost and is never a missing edge.
        /// </summary>
        public double DefaultForbiddenTurnCosts { get; set; }

        /// <summary>
        /// Only the U-turn and forbidden-turn defaults get values here (10 and 1e9). The task is
        /// kept as given.
        /// </summary>
        public ArcsToNodesTransformer(ClusterOptimizationTask problemData)
        {
            this.DefaultUTurnCosts = 10;
            this.DefaultForbiddenTurnCosts = 1e9;
            this.problemData = problemData;
        }

        /// <summary>
        /// Wraps a tour position around the node list. For example, index 5 with count 4 gives 1.
        /// Callers only pass non-negative indexes inside loops that run while count is above 0, so
        /// the modulo never divides by zero there.
        /// </summary>
        private int GetZeroBasedIndex(int index, int count)
        {
            return index % count;
        }
        /// <summary>
        /// Maps one road arc to an instance-graph edge between the shared vertices of its two
        /// intersections. The edge's collection type depends on whether the arc has demand and on
        /// its side type. The same transformedNodes dictionary must be passed for every arc of one
        /// graph, so that arcs meeting at an intersection share one vertex object.
        /// </summary>
        private TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> CreateTaggedEdge
            (HashSet<Arc> clusterArcs, Dictionary<int, ClusterOptimizationNode> transformedNodes, Arc arc, bool hasDemand)
        {
            // Vertices are keyed by intersection Id. The first arc that touches an intersection
            // creates its vertex, and every later arc reuses it, which makes the graph connected
            // through shared objects.
            if (!transformedNodes.ContainsKey(arc.Begin.Id))
            {
                transformedNodes.Add(arc.Begin.Id, new ClusterOptimizationNode()
                {
                    NodeID = arc.Begin.Id
                });
            }
            if (!transformedNodes.ContainsKey(arc.End.Id))
            {
                transformedNodes.Add(arc.End.Id, new ClusterOptimizationNode()
                {
                    NodeID = arc.End.Id
                });
            }

            // Arcs without demand, and demand arcs of any type other than RightSide or BothSides,
            // keep this type and are only driven through.
            CollectionType collectionType = CollectionType.DEADHEADING;
            // Both costs start as the arc length in metres, the scale of the turn costs (the solver takes whole numbers). Only the gadgets built later change them.
            double collectionCosts = arc.GetLength(Zennetia.SyraLor.DistanceUnit.METERS);
            double deadheadingCosts = collectionCosts;
            // A RightSide arc is always collected from one side. A BothSides arc becomes a zigzag
            // only when its reverse arc exists and is itself part of the cluster; otherwise it
            // also falls back to single-side collection.
            if (hasDemand)
            {
                switch (arc.Type)
                {
                    case ArcType.RightSide:
                        collectionType = CollectionType.SINGLE_SIDE_COLLECTION;
                        break;
                    case ArcType.BothSides:
                        // Membership is tested against the clusterArcs set passed in. Non-demand
                        // arcs are given an empty set, so this branch is reached only for cluster
                        // arcs.
                        if (arc.Reverse != null && clusterArcs.Contains(arc.Reverse))
                        {
                            collectionType = CollectionType.ZIGZAG_COLLECTION;
                        }
                        else
                        {
                            collectionType = CollectionType.SINGLE_SIDE_COLLECTION;
                        }
                        break;
                }
            }

            // Both cost arguments hold the same length here, so their order does not matter at
            // this point. The gadgets later separate them.
            var attributes = new ClusterOptimizationArcAttributes(collectionType, deadheadingCosts, collectionCosts, arc);
            return new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>
                (transformedNodes[arc.Begin.Id], transformedNodes[arc.End.Id], attributes);
        }
        /// <summary>
        /// Builds the four-node gadget for a zigzag edge and its reverse. m1 and m2 sit at the
        /// edge's source and target and are tied to the forward edge. m3 and m4 sit at the same two
        /// intersections but are tied to the reverse edge, while keeping the forward edge's source
        /// and target as their endpoints. reverseEdge must not be null, because its tag is read
        /// directly.
        /// </summary>
        private IEnumerable<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> TransformZigZagCollection
            (TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> edge,
            TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> reverseEdge,
            out Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode> zigZagNodes)
        {
            // Each node keeps the intersection vertex it stands for, the endpoint pair and its
            // reference edge. Later steps rely on these four values to find matching street-graph
            // copies and to recover the instance edge when a tour is decoded.
            var m1 = new ClusterOptimizationNode(edge.Source, edge.Source, edge.Target, edge);
            var m2 = new ClusterOptimizationNode(edge.Target, edge.Source, edge.Target, edge);
            var m3 = new ClusterOptimizationNode(edge.Source, edge.Source, edge.Target, reverseEdge);
            var m4 = new ClusterOptimizationNode(edge.Target, edge.Source, edge.Target, reverseEdge);

            // The traversal edges in both directions are lowered by BigMCosts. This makes them far
            // cheaper than any external edge, so a tour search is pushed to use them.
            var edgeM1M2 = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                m1,
                m2,
                new ClusterOptimizationArcAttributes(
                    edge.Tag.CollectionType,
                    -ClusterOptimizationArcAttributes.BigMCosts + edge.Tag.CollectionCosts,
                    edge.Tag.DeadheadingCosts,
                    edge.Tag.OriginalArc)
                );
            var edgeM2M1 = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                m2,
                m1,
                new ClusterOptimizationArcAttributes(
                    edge.Tag.CollectionType,
                    -ClusterOptimizationArcAttributes.BigMCosts + edge.Tag.CollectionCosts,
                    edge.Tag.DeadheadingCosts,
                    edge.Tag.OriginalArc)
                 );
            var edgeM3M4 = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                m3,
                m4,
                new ClusterOptimizationArcAttributes(
                    reverseEdge.Tag.CollectionType,
                    -ClusterOptimizationArcAttributes.BigMCosts + reverseEdge.Tag.CollectionCosts,
                    reverseEdge.Tag.DeadheadingCosts,
                    reverseEdge.Tag.OriginalArc)
                );
            var edgeM4M3 = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                m4,
                m3,
                new ClusterOptimizationArcAttributes(
                    reverseEdge.Tag.CollectionType,
                    -ClusterOptimizationArcAttributes.BigMCosts + reverseEdge.Tag.CollectionCosts,
                    reverseEdge.Tag.DeadheadingCosts,
                    reverseEdge.Tag.OriginalArc)
                 );
            // The connectors between m2 and m3 are also lowered by BigMCosts and carry no original
            // arc. They also subtract the forward collection cost, so m1→m2→m3→m4 totals
            // -3·BigMCosts plus the reverse edge's collection cost, because the forward edge's
            // cost cancels out. For example, with forward 120 and reverse 110, the non-BigM part
            // is 120 − 120 + 110 = 110.
            var edgeM2M3 = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                m2,
                m3,
                new ClusterOptimizationArcAttributes(
                    CollectionType.DEADHEADING,
                    -ClusterOptimizationArcAttributes.BigMCosts - edge.Tag.CollectionCosts,
                    0,
                    null));
            var edgeM3M2 = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                m3,
                m2,
                new ClusterOptimizationArcAttributes(
                    CollectionType.DEADHEADING,
                    -ClusterOptimizationArcAttributes.BigMCosts - edge.Tag.CollectionCosts,
                    0,
                    null));
            // The tuple order is m1, m2, m3, m4. Later steps read only Item2 and Item3: they keep
            // the inner nodes out of external edges and detect a zigzag passage while a tour is
            // decoded.
            zigZagNodes = new Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>(m1, m2, m3, m4);
            return new List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>()
                { edgeM1M2, edgeM3M4, edgeM2M1, edgeM4M3,  edgeM3M2, edgeM2M3};
        }
        /// <summary>
        /// Builds the two-node gadget for a single-side edge: m1 at its source and m2 at its
        /// target, both tied to the edge. This is also applied to the fake end-to-start edge.
        /// </summary>
        private IEnumerable<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> TransformSingleSideCollection
            (TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> edge)
        {
            var m1 = new ClusterOptimizationNode(edge.Source, edge.Source, edge.Target, edge);
            var m2 = new ClusterOptimizationNode(edge.Target, edge.Source, edge.Target, edge);
            // Only the forward direction gets the BigMCosts reduction, so the tour search is drawn
            // to take it from m1 to m2.
            var edgeM1M2 = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                m1,
                m2,
                new ClusterOptimizationArcAttributes(
                    edge.Tag.CollectionType,
                    -ClusterOptimizationArcAttributes.BigMCosts + edge.Tag.CollectionCosts,
                    edge.Tag.DeadheadingCosts,
                    edge.Tag.OriginalArc)
            );
            // The backward edge exists but costs 1e9 for both values, which makes collecting
            // against the arc's direction practically never chosen.
            var edgeM2M1 = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                m2,
                m1,
                new ClusterOptimizationArcAttributes(
                    edge.Tag.CollectionType,
                    1e9,
                    1e9,
                    edge.Tag.OriginalArc)
                 );
            return new List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>() { edgeM1M2, edgeM2M1 };
        }
        /// <summary>
        /// Builds the intersection-level graph: demand edges come from the cluster, and deadheading
        /// edges come from every other road-network arc. It then closes an open route from start to
        /// end into a cycle with two fake vertices. Both start and end must be endpoints of some
        /// arc, or the First lookups throw InvalidOperationException.
        /// </summary>
        public BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>
           TransformToInstanceGraph(Cluster cluster, RoadNetwork roadNetwork, Intersection start, Intersection end)
        {
            var timeIt = System.Diagnostics.Stopwatch.StartNew();
            var instanceGraph = new BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
            // One shared dictionary for both loops, so cluster and non-cluster arcs at the same
            // intersection end up on the same vertex.
            var transformedNodes = new Dictionary<int, ClusterOptimizationNode>();
            var clusterArcs = cluster.GetArcs();

            // Cluster arcs are added first and marked as demand. Each call gets a set of all
            // cluster arcs so it can check whether a BothSides arc's reverse also belongs to the
            // cluster.
            foreach (Arc originalArc in clusterArcs)
            {
                var edge = CreateTaggedEdge(new HashSet<Arc>(clusterArcs), transformedNodes, originalArc, hasDemand: true);
                instanceGraph.AddVerticesAndEdge(edge);
            }
            // All remaining network arcs are added with no demand, so later shortest paths can
            // drive through streets outside the cluster.
            foreach (Arc notClusterArc in roadNetwork.Where(x => !clusterArcs.Contains(x)))
            {
                var edge = CreateTaggedEdge(new HashSet<Arc>(), transformedNodes, notClusterArc, hasDemand: false);
                instanceGraph.AddVerticesAndEdge(edge);
            }

            // A zigzag edge needs an edge between the same vertices in the opposite direction,
            // because TransformToATSPGraph looks that edge up to build its gadget. When none is
            // found, the edge is downgraded to single-side collection here, before any gadget is
            // built.
            foreach (TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> edge in instanceGraph.Edges)
            {
                TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> reverseEdge = null;
                if (edge.Tag.CollectionType == CollectionType.ZIGZAG_COLLECTION)
                {
                    if (!instanceGraph.TryGetEdge(edge.Target, edge.Source, out reverseEdge))
                    {
                        edge.Tag.CollectionType = CollectionType.SINGLE_SIDE_COLLECTION;
                    }
                }
            }




            // Picks the existing vertices for the route's start and end intersections. The fake
            // edges attach to these, so paths from the fake start run through the real start and
            // paths into the fake end come from the real end.
            var fakeFirstClusterIntersection = instanceGraph.Vertices.First(x => x.NodeID == start.Id);
            var fakeLastClusterIntersection = instanceGraph.Vertices.First(x => x.NodeID == end.Id);

            // The fake vertices use the negative ids defined above. The external-edge methods
            // recognise them by those ids and add the BigMCosts surcharge to their outgoing edges.
            var fakeStart = new ClusterOptimizationNode() { NodeID = ArcsToNodesTransformer.FAKE_START_NODE_ID };
            var fakeEnd = new ClusterOptimizationNode() { NodeID = ArcsToNodesTransformer.FAKE_END_NODE_ID };

            instanceGraph.AddVertex(fakeStart);
            instanceGraph.AddVertex(fakeEnd);


            // The end-to-start edge is typed as single-side collection, so TransformToATSPGraph
            // turns it into a gadget like any demand edge. Its forward traversal gets the
            // BigMCosts reduction, and that pulls the tour through the point where the open route
            // is joined into a cycle.
            var fakeStartAttributes = new ClusterOptimizationArcAttributes(CollectionType.SINGLE_SIDE_COLLECTION,
                1,
                1e9,
                null);
            // The link from the fake start into the real start, and the one from the real end into
            // the fake end, cost nothing. Shortest paths that pass through them therefore add
            // nothing for the fake part.
            var returnFakeStartDeadheadingAttributes = new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING,
                0,
                0,
                null);
            var returnFakeEndNodeAttributes = new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING,
                0,
                0,
                null);
            // These two edges are DEADHEADING, so TransformToATSPGraph skips them. They are used
            // only as road segments in the shortest-path graphs.
            instanceGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(fakeStart, fakeFirstClusterIntersection, returnFakeStartDeadheadingAttributes));
            instanceGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(fakeLastClusterIntersection, fakeEnd, returnFakeEndNodeAttributes));
            instanceGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(fakeEnd, fakeStart, fakeStartAttributes));
            timeIt.Stop();

            return instanceGraph;
        }
        /// <summary>
        /// Builds a turn-aware graph for shortest paths. Every instance edge becomes four oriented
        /// copies, two at each endpoint, with a cheap edge along the arc and a 1e9 edge against it.
        /// Copies meeting at an intersection are then linked by edges that carry the turn cost
        /// between the two arcs. The AddExternalEdges and decoding methods find start and target
        /// copies in this graph by referenced intersection, endpoint pair and edge.
        /// </summary>
        public BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>
           TransformToStreetDistanceDirectedGraph(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>
                                                    instanceGraph)
        {

            var timeIt = System.Diagnostics.Stopwatch.StartNew();
            var directedGraph = new BidirectionalGraph<ClusterOptimizationNode,
                                                        TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();

            // Collects, for each instance vertex, every copy placed at that intersection. The turn
            // step below searches these lists instead of the whole graph, and only copies of real
            // instance edges are ever listed.
            var vertexPairs = new Dictionary<ClusterOptimizationNode, List<ClusterOptimizationNode>>();
            foreach (var edge in instanceGraph.Edges)
            {

                // Copy meanings, for an edge from A to B: the direct From copy is at A and the
                // direct To copy is at B, both oriented A→B. The reverse From copy is at A and the
                // reverse To copy is at B, both oriented B→A.
                var directConnectionFrom = new ClusterOptimizationNode(edge.Source, edge.Source, edge.Target, edge);
                var directConnectionTo = new ClusterOptimizationNode(edge.Target, edge.Source, edge.Target, edge);
                var reverseConnectionFrom = new ClusterOptimizationNode(edge.Source, edge.Target, edge.Source, edge);
                var reverseConnectionTo = new ClusterOptimizationNode(edge.Target, edge.Target, edge.Source, edge);

                if (!vertexPairs.ContainsKey(edge.Source))
                {
                    vertexPairs.Add(edge.Source, new List<ClusterOptimizationNode>());
                }
                if (!vertexPairs.ContainsKey(edge.Target))
                {
                    vertexPairs.Add(edge.Target, new List<ClusterOptimizationNode>());
                }
                // Each endpoint registers two copies: the source gets both From copies and the
                // target gets both To copies. This gives the turn step every way of arriving at or
                // leaving an intersection.
                vertexPairs[edge.Source].Add(directConnectionFrom);
                vertexPairs[edge.Source].Add(reverseConnectionFrom);
                vertexPairs[edge.Target].Add(directConnectionTo);
                vertexPairs[edge.Target].Add(reverseConnectionTo);


                directedGraph.AddVertex(directConnectionFrom);
                directedGraph.AddVertex(directConnectionTo);
                directedGraph.AddVertex(reverseConnectionFrom);
                directedGraph.AddVertex(reverseConnectionTo);

                // Driving along the arc keeps the instance edge's costs and its original arc. The
                // decoding methods use the endpoints of this edge to map a path back to instance
                // edges.
                directedGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                                                directConnectionFrom,
                                                directConnectionTo,
                                                new ClusterOptimizationArcAttributes(
                                                    CollectionType.DEADHEADING,
                                                    edge.Tag.CollectionCosts,
                                                    edge.Tag.DeadheadingCosts,
                                                    edge.Tag.OriginalArc)));


                // Driving against the arc costs 1e9 and has no original arc, so shortest paths
                // avoid it unless nothing else connects.
                directedGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                                                reverseConnectionTo,
                                                reverseConnectionFrom,
                                                new ClusterOptimizationArcAttributes(
                                                    CollectionType.DEADHEADING,
                                                    1e9,1e9)));


            }


            // completedInstanceGraph is a working copy of the instance graph. It is completed with a reverse for
            // every edge so turns can be enumerated in both directions.
            BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> completedInstanceGraph = new BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
            // Only edges are copied in. A vertex with no edge at all in the instance graph is not
            // part of the copy and gets no turns.
            completedInstanceGraph.AddVerticesAndEdgeRange(instanceGraph.Edges);

            // Maps every edge to its opposite-direction partner in both directions. Turn building
            // uses it to find the copies belonging to the reverse of an arriving or departing
            // edge.
            Dictionary<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>,
                       TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> edgeToReverse
                       = new Dictionary<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>,
                                        TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();

            foreach (TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> edge in instanceGraph.Edges)
            {
                TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> reverseEdge;
                if (!instanceGraph.TryGetEdge(edge.Target, edge.Source, out reverseEdge))
                {
                    // A missing reverse is created with zero costs and no original arc. It is
                    // added only to completedInstanceGraph, never to the instance graph.
                    reverseEdge = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                        edge.Target,
                        edge.Source,
                        new ClusterOptimizationArcAttributes(
                            CollectionType.DEADHEADING,
                            0,
                            0));

                    completedInstanceGraph.AddEdge(reverseEdge);
                }
                // The guards keep the first pairing when two edges would claim the same partner.
                // An edge that already appeared as someone else's reverse is not overwritten.
                if (!edgeToReverse.ContainsKey(edge)) edgeToReverse.Add(edge, reverseEdge);
                if (!edgeToReverse.ContainsKey(reverseEdge)) edgeToReverse.Add(reverseEdge, edge);
            }

            // Enumerates every turn: for each edge arriving at a vertex, each edge leaving that
            // vertex, including the synthetic reverses. This covers a U-turn back onto the reverse
            // of the arriving edge.
            foreach (var edge in completedInstanceGraph.Edges)
            {
                foreach (var outEdge in completedInstanceGraph.OutEdges(edge.Target))
                {
                    // A turn with no rule below costs nothing, for example going straight between
                    // two arcs when no connection attribute is defined.
                    double costs = 0;
                    
                    // Connection attributes can only be read when both edges carry a road arc.
                    // Fake edges and synthetic reverses fall through to the plain U-turn test.
                    if (edge.Tag.OriginalArc != null && outEdge.Tag.OriginalArc != null)
                    {
                        //is arcconnectionattr defined?
                        ArcConnectionAttribute connection_attr = edge.Tag.OriginalArc.GetConnectionAttributes(outEdge.Tag.OriginalArc);

                        if (connection_attr != null)
                        {
                            // Int32.MaxValue is treated as a forbidden turn and replaced by the
                            // forbidden default (1e9 unless changed). The turn stays in the graph,
                            // but is very expensive.
                            if (connection_attr.Costs == Int32.MaxValue)
                            {
                                costs = this.DefaultForbiddenTurnCosts;
                            }
                            else if (connection_attr.Costs <= 0)
                            {
                                //this case should never happen : try to distinguish turns nonetheless
                                switch (connection_attr.TurnType) {
                                    // For a non-positive stored cost the turn type picks a
                                    // default. With the constructor defaults, a left or right turn
                                    // costs 0, a U-turn costs 10, and an unknown type stays 0.
                                    case TurnType.STRAIGHT_AHEAD:
                                        costs = 0;
                                        break;
                                    case TurnType.LEFT:
                                        costs = this.DefaultLeftTurnCosts;
                                        break;
                                    case TurnType.RIGHT:
                                        costs = this.DefaultRightTurnCosts;
                                        break;
                                    case TurnType.UTURN:
                                        costs = this.DefaultUTurnCosts;
                                        break;
                                    default:
                                        break;
                                }
                            } else {
                                // A positive stored cost other than Int32.MaxValue is used as
                                // given. For example, a stored 25 becomes a turn cost of 25.
                                costs = connection_attr.Costs;
                            }
                        }
                        else if (outEdge.Target == edge.Source)
                        {
                            // Without a connection attribute, only a turn that leads straight back
                            // to the arriving edge's source is charged, and it gets the U-turn
                            // default.
                            costs = DefaultUTurnCosts;
                        }

                    }
                    else if (outEdge.Target == edge.Source)
                    {
                        // When either edge has no road arc, only a move back to the arriving
                        // edge's source costs anything. For example, a reversal on a fake edge
                        // costs the U-turn default of 10.
                        costs = DefaultUTurnCosts;
                    }

                    // This is the arriving edge's direct To copy: it sits at the shared vertex,
                    // refers to the arriving edge and keeps its endpoints. It is the state reached
                    // by driving that edge forward.
                    var edgeSourceRefCopy1 = vertexPairs[edge.Target].Where(x => x.ReferenceEdge == edge && x.Source == edge.Source && x.Target == edge.Target).FirstOrDefault();
                    // This is the reverse From copy of the arriving edge's reverse, which has the
                    // same endpoint pair. It is null when that reverse is synthetic, because
                    // synthetic reverses were never given copies.
                    var edgeSourceRefCopy2 = vertexPairs[edge.Target].Where(x => x.ReferenceEdge == edgeToReverse[edge] && x.Source == edge.Source && x.Target == edge.Target).FirstOrDefault();
                    // This is the departing edge's direct From copy: it sits at the shared vertex,
                    // and the copy's forward arc edge starts here.
                    var outEdgeSourceCopy1 = vertexPairs[edge.Target].Where(x => x.ReferenceEdge == outEdge && x.Source == outEdge.Source && x.Target == outEdge.Target).FirstOrDefault();
                    // This is the reverse To copy of the departing edge's reverse, the copy where
                    // driving against that reverse begins. It is null when the reverse is
                    // synthetic.
                    var outEdgeSourceCopy2 = vertexPairs[edge.Target].Where(x => x.ReferenceEdge == edgeToReverse[outEdge] && x.Source == outEdge.Source && x.Target == outEdge.Target).FirstOrDefault();
                    // Up to four turn edges join each existing arriving copy to each existing
                    // departing copy, all with the same turn cost. A null copy simply drops its
                    // combinations.
                    if (edgeSourceRefCopy1 != null && outEdgeSourceCopy1 != null)
                        directedGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                            edgeSourceRefCopy1,
                            outEdgeSourceCopy1,
                            new ClusterOptimizationArcAttributes(
                                CollectionType.DEADHEADING,
                                costs,
                                costs)));
                    if (edgeSourceRefCopy1 != null && outEdgeSourceCopy2 != null)
                        directedGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                            edgeSourceRefCopy1,
                            outEdgeSourceCopy2,
                            new ClusterOptimizationArcAttributes(
                                CollectionType.DEADHEADING,
                                costs,
                                costs)));
                    if (edgeSourceRefCopy2 != null && outEdgeSourceCopy1 != null)
                        directedGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                            edgeSourceRefCopy2,
                            outEdgeSourceCopy1,
                            new ClusterOptimizationArcAttributes(
                                CollectionType.DEADHEADING,
                                costs,
                                costs)));
                    if (edgeSourceRefCopy2 != null && outEdgeSourceCopy2 != null)
                        directedGraph.AddEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                            edgeSourceRefCopy2,
                            outEdgeSourceCopy2,
                            new ClusterOptimizationArcAttributes(
                                CollectionType.DEADHEADING,
                                costs,
                                costs)));
                }
            }

            timeIt.Stop();

            return directedGraph;
        }

        /// <summary>
        /// Same as the two-argument overload, but the zigzag tuples are thrown away. External-edge
        /// building and decoding both need that list, so this overload cannot be used when zigzags
        /// are present.
        /// </summary>
        public BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>
            TransformToATSPGraph(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph)
        {
            List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes;
            return TransformToATSPGraph(instanceGraph, out zigZagNodes);
        }
        /// <summary>
        /// Builds the graph the tour is searched on. It holds only gadget nodes for collection
        /// edges, including the fake end-to-start edge, and starts without any edges between
        /// different gadgets. Its nodes are new objects that point back to instance vertices and
        /// edges, and the tuples returned here must be kept for the later steps.
        /// </summary>
        public BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>
            TransformToATSPGraph(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph, out List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes)
        {
            var timeIt = System.Diagnostics.Stopwatch.StartNew();
            zigZagNodes = new List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>>();
            var atspGraph = new BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
            // Holds reverses of zigzag edges that are already expanded. When the loop reaches such
            // a reverse it is skipped, so each zigzag pair yields a single gadget and a single
            // tuple.
            var visitedZigZagEdges = new HashSet<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
            foreach (var edge in instanceGraph.Edges)
            {
                if (!visitedZigZagEdges.Contains(edge))
                {
                    // Pure driving edges get no ATSP nodes. They are reached only through shortest
                    // paths added later.
                    if (edge.Tag.CollectionType == CollectionType.DEADHEADING)
                    {
                        continue;
                    }
                    else if (edge.Tag.CollectionType == CollectionType.SINGLE_SIDE_COLLECTION)
                    {
                        atspGraph.AddVerticesAndEdgeRange(TransformSingleSideCollection(edge));
                    }
                    else if (edge.Tag.CollectionType == CollectionType.ZIGZAG_COLLECTION)
                    {
                        TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> reverseEdge;
                        // The zigzag's reverse is found by its endpoints. TransformToInstanceGraph
                        // downgraded every zigzag without such an edge, so the gadget always
                        // receives a reverse for graphs built there.
                        instanceGraph.TryGetEdge(edge.Target, edge.Source, out reverseEdge);
                        Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode> zigZagNode;
                        var transformedEdges = TransformZigZagCollection(edge, reverseEdge, out zigZagNode);
                        atspGraph.AddVerticesAndEdgeRange(transformedEdges);
                        zigZagNodes.Add(zigZagNode);
                        // Marking the reverse here works because it is visited later in the edge
                        // loop, or, if it was visited earlier, it was expanded as its own zigzag.
                        visitedZigZagEdges.Add(reverseEdge);
                    }
                }
            }

            timeIt.Stop();

            return atspGraph;
        }
        /// <summary>
        /// Adds a driving edge from every usable ATSP node to every other one it is not already
        /// linked to. The cost is that of the cheapest route through the street-distance graph. One
        /// shortest-path search runs per start node, so the work grows with the square of the node
        /// count. The graph passed in is changed in place.
        /// </summary>
        public void AddExternalEdges(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                     BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> streetDistanceDirectedGraph,
                                     List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes,
                                     ResourceManager resources)
        {
            var timeIt = System.Diagnostics.Stopwatch.StartNew();
            // A* with a zero heuristic behaves like Dijkstra. The search is weighted by the second
            // cost value of each street edge, while the edge costs written below add up
            // CollectionCosts along the path found.
            var shortestPath = new AStarShortestPathAlgorithm<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>(
                streetDistanceDirectedGraph, edge => edge.Tag.DeadheadingCosts, node => 0);

            // The inner zigzag nodes (Item2 and Item3) get no external edges. A tour can therefore
            // reach a zigzag gadget only through its outer nodes.
            var ignoredNodes = new HashSet<ClusterOptimizationNode>();
            zigZagNodes.SelectMany(x => new List<ClusterOptimizationNode>() { x.Item2, x.Item3 }).ToList().ForEach(x =>
            ignoredNodes.Add(x));

            // Also serves as the target set, so every surviving pair is linked in both directions.
            HashSet<ClusterOptimizationNode> atspNodes = new HashSet<ClusterOptimizationNode>(atspGraph.Vertices.Except(ignoredNodes));

            foreach (var from in atspNodes)
            {
                var timeItFrom = System.Diagnostics.Stopwatch.StartNew();
                int resourceIntersectionIdFrom = from.ReferencedNode.NodeID;
                // Both fake ids count as fake start here. Any edge leaving either fake node for a
                // real node gets the surcharge below.
                bool isFakeStart = resourceIntersectionIdFrom == FAKE_START_NODE_ID || resourceIntersectionIdFrom == FAKE_END_NODE_ID;
                // The company-start vertex constant comes from the task. Edges leaving it to other
                // nodes get the same BigMCosts surcharge.
                bool isFakeCompanyStart = resourceIntersectionIdFrom == ClusterOptimizationTask.FAKE_COMPANY_START_VERTEX;

                /*===== FIND ENTRY NODE OF street-distance-graph for specific start(from) node of atsp-graph =====*/
                ClusterOptimizationNode fromEntryNode = null;
                // A node standing at its endpoint's target, such as m2 of a single-side gadget,
                // starts the search at the copy with the same endpoint pair and edge. For an edge
                // from A to B, that is the direct To copy at B, the state after driving the arc.
                // Other nodes start at the copy with the endpoints swapped. First throws if no
                // copy matches.
                if (from.ReferencedNode == from.Target)
                {
                    fromEntryNode = streetDistanceDirectedGraph.Vertices.Where(x =>
                                                                               x.ReferencedNode == from.ReferencedNode)
                                                     .Where(x => x.Source == from.Source && x.Target == from.Target && x.ReferenceEdge == from.ReferenceEdge).First();
                }
                else
                {
                    // For m1 of an edge from A to B this selects the reverse From copy at A.
                    // Shortest paths out of a gadget's start node therefore begin from that copy,
                    // not from the direct one.
                    fromEntryNode = streetDistanceDirectedGraph.Vertices.Where(x => x.ReferencedNode == from.ReferencedNode).Where(x => x.Source == from.Target && x.Target == from.Source && x.ReferenceEdge == from.ReferenceEdge).First();
                }


                /*===== PERFORM DIJSKTRA FOR CURRENT entryNode ON street-distance-graph? =====*/
                var timeItDijkstra = System.Diagnostics.Stopwatch.StartNew();
                VertexPredecessorRecorderObserver<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> predecessorRecorder = new VertexPredecessorRecorderObserver<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
                // The recorder is attached only for this run and released by the using block, so
                // each start node gets its own predecessor tree.
                using (predecessorRecorder.Attach(shortestPath))
                {
                    shortestPath.Compute(fromEntryNode);
                }
                timeItDijkstra.Stop();



                var internalNodes = new HashSet<ClusterOptimizationNode>(atspNodes);
                // Every other usable node is a candidate target for the tree just computed.
                foreach (var to in internalNodes.Except(new List<ClusterOptimizationNode>() { from }))
                {
                    // Gadget edges already in the graph, and pairs handled earlier, are left as
                    // they are. This keeps the BigMCosts-lowered gadget edges from being
                    // duplicated.
                    if (atspGraph.ContainsEdge(from, to)) continue;

                    int resourceIntersectionIdTo = to.ReferencedNode.NodeID;
                    double additionalFakeCosts = 0;
                    // For example, an edge from the fake end node to a real node with path cost
                    // 300 gets 300 + BigMCosts. An edge between the two fake nodes gets no
                    // surcharge.
                    if (isFakeStart && resourceIntersectionIdTo != FAKE_START_NODE_ID && resourceIntersectionIdTo != FAKE_END_NODE_ID)
                    {
                        additionalFakeCosts = ClusterOptimizationArcAttributes.BigMCosts;
                    }
                    else if (isFakeCompanyStart && resourceIntersectionIdTo != ClusterOptimizationTask.FAKE_COMPANY_START_VERTEX)
                    {
                        additionalFakeCosts = ClusterOptimizationArcAttributes.BigMCosts;
                    }

                    ClusterOptimizationNode toEntryNode = null;
                    // Targets are entered the other way round: a node at its edge's source maps to
                    // the direct From copy, where driving the arc begins. Otherwise the copy with
                    // swapped endpoints is used.
                    if (to.ReferencedNode == to.Source)
                    {
                        toEntryNode = streetDistanceDirectedGraph.Vertices.Where(x => x.ReferencedNode == to.ReferencedNode).Where(x => x.Source == to.Source && x.Target == to.Target && x.ReferenceEdge == to.ReferenceEdge).First();
                    }
                    else
                    {
                        toEntryNode = streetDistanceDirectedGraph.Vertices.Where(x => x.ReferencedNode == to.ReferencedNode).Where(x => x.Source == to.Target && x.Target == to.Source && x.ReferenceEdge == to.ReferenceEdge).First();
                    }

                    IEnumerable<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> pathFromTo;
                    // Any unreachable pair stops the whole transformation with a user-facing error
                    // that names the positions of both intersections, looked up through resources.
                    if (!predecessorRecorder.TryGetPath(toEntryNode, out pathFromTo))
                    {
                        throw new UserErrorException("Während der Optimierung konnte kein Pfad von '" + resources.Get<Intersection>(from.ReferencedNode.NodeID).Position + "' nach '" + resources.Get<Intersection>(to.ReferencedNode.NodeID).Position + "' gefunden werden");
                    }
                    // The cost is the sum of CollectionCosts along the path. For example, a turn
                    // of 0, an arc of 120 and a U-turn of 10 add up to 130 before any surcharge.
                    var costsFromTo = pathFromTo.Sum(x => x.Tag.CollectionCosts);
                    atspGraph.AddEdge(
                    new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                        from, to, new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING, costsFromTo + additionalFakeCosts, costsFromTo + additionalFakeCosts)));
                }
                timeItFrom.Stop();
            }
            timeIt.Stop();
        }
        /// <summary>
        /// Same pairing as the public A* version, but the searches are done by the supplied
        /// DepthLimitedDijkstra, either on the street-distance graph or on the instance graph as
        /// chosen by the flag. An unreachable pair gets a BigMCosts edge instead of an exception.
        /// </summary>
        private void AddExternalEdges(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> graph,
                                      BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                      List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes,
                                      ResourceManager resources,
                                      DepthLimitedDijkstra depthLimitedDijkstra,
                                      bool graphIsStreetDistanceDirectedGraph)
        {

            var ignoredNodes = new HashSet<ClusterOptimizationNode>();
            zigZagNodes.SelectMany(x => new List<ClusterOptimizationNode>() { x.Item2, x.Item3 }).ToList().ForEach(x =>
            ignoredNodes.Add(x));


            HashSet<ClusterOptimizationNode> atspNodes = new HashSet<ClusterOptimizationNode>(atspGraph.Vertices.Except(ignoredNodes));

            foreach (var from in atspNodes)
            {

                int resourceIntersectionIdFrom = from.ReferencedNode.NodeID;
                bool isFakeStart = resourceIntersectionIdFrom == FAKE_START_NODE_ID || resourceIntersectionIdFrom == FAKE_END_NODE_ID;
                bool isFakeCompanyStart = resourceIntersectionIdFrom == ClusterOptimizationTask.FAKE_COMPANY_START_VERTEX;

                ClusterOptimizationNode fromEntryNode = null;
                // On the street-distance graph the start copy is chosen exactly as in the A*
                // version.
                if (graphIsStreetDistanceDirectedGraph)
                {
                    /* remap current from-node to edge-copy on which it is placed as entry node (on this one we have to start dijkstra) */
                    if (from.ReferencedNode == from.Target)
                    {
                        fromEntryNode = graph.Vertices.Where(x =>
                                                                                   x.ReferencedNode == from.ReferencedNode)
                                                         .Where(x => x.Source == from.Source && x.Target == from.Target && x.ReferenceEdge == from.ReferenceEdge).First();
                    }
                    else
                    {
                        fromEntryNode = graph.Vertices.Where(x => x.ReferencedNode == from.ReferencedNode).Where(x => x.Source == from.Target && x.Target == from.Source && x.ReferenceEdge == from.ReferenceEdge).First();
                    }
                }
                else
                {
                    // On the instance graph the node's own referenced intersection vertex is the
                    // start, so orientation and turns play no part.
                    fromEntryNode = graph.Vertices.Where(x => x == from.ReferencedNode).First();
                }

                // One computation per start node. The per-target calls below ask the same object
                // for paths from this start.
                depthLimitedDijkstra.Compute(fromEntryNode);

                var internalNodes = new HashSet<ClusterOptimizationNode>(atspNodes);
                foreach (var to in internalNodes)
                {
                    // Self-pairs are skipped here by comparison instead of by Except, with the
                    // same effect.
                    if (from == to) continue;
                    if (atspGraph.ContainsEdge(from, to)) continue;

                    int resourceIntersectionIdTo = to.ReferencedNode.NodeID;
                    double additionalFakeCosts = 0;
                    if (isFakeStart && resourceIntersectionIdTo != FAKE_START_NODE_ID && resourceIntersectionIdTo != FAKE_END_NODE_ID)
                    {
                        additionalFakeCosts = ClusterOptimizationArcAttributes.BigMCosts;
                    }
                    else if (isFakeCompanyStart && resourceIntersectionIdTo != ClusterOptimizationTask.FAKE_COMPANY_START_VERTEX)
                    {
                        additionalFakeCosts = ClusterOptimizationArcAttributes.BigMCosts;
                    }

                    ClusterOptimizationNode toEntryNode = null;
                    if (graphIsStreetDistanceDirectedGraph)
                    {
                        if (to.ReferencedNode == to.Source)
                        {
                            toEntryNode = graph.Vertices.Where(x => x.ReferencedNode == to.ReferencedNode).Where(x => x.Source == to.Source && x.Target == to.Target && x.ReferenceEdge == to.ReferenceEdge).First();
                        }
                        else
                        {
                            toEntryNode = graph.Vertices.Where(x => x.ReferencedNode == to.ReferencedNode).Where(x => x.Source == to.Target && x.Target == to.Source && x.ReferenceEdge == to.ReferenceEdge).First();
                        }
                    }
                    else
                    {
                        //Map internal atsp-node to node on instance graph (id for both is the intersection id)
                        toEntryNode = graph.Vertices.Where(x => x == to.ReferencedNode).First();
                    }

                    double additionalCostsFromTo;
                    List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> pathFromTo;
                    // When the depth-limited search reports no path, the edge costs exactly
                    // BigMCosts. The fake surcharge is not added in that case.
                    if (!depthLimitedDijkstra.TryGetComputedPath(fromEntryNode, toEntryNode, out pathFromTo, out additionalCostsFromTo))
                    {

                        /* Build penga edge if dijkstra is not possible because of 
                         * insufficient edge-depth
                         */
                        atspGraph.AddEdge(
                                      new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                                        from,
                                        to,
                                        new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING,
                                                                             ClusterOptimizationArcAttributes.BigMCosts,
                                                                             ClusterOptimizationArcAttributes.BigMCosts)));
                    }
                    else
                    {
                        // The cost returned by the search is replaced by the sum of
                        // CollectionCosts along the path. Only the path is taken from the search.
                        additionalCostsFromTo = pathFromTo.Sum(x => x.Tag.CollectionCosts);
                        atspGraph.AddEdge(
                        new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                            from, to, new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING, additionalCostsFromTo + additionalFakeCosts, additionalCostsFromTo + additionalFakeCosts)));
                    }
                }
            }
        }
        /// <summary>
        /// Runs the depth-limited pairing on the turn-aware graph, so external costs include turn
        /// costs.
        /// </summary>
        public void AddExternalEdgesUsingStreetDistanceDirectedGraph(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                     BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> streetDistanceDirectedGraph,
                                     List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes,
                                     ResourceManager resources,
                                     DepthLimitedDijkstra depthLimitedDijkstra)
        {
            AddExternalEdges(streetDistanceDirectedGraph,
                             atspGraph,
                             zigZagNodes,
                             resources,
                             depthLimitedDijkstra,
                             graphIsStreetDistanceDirectedGraph: true);
        }
        /// <summary>
        /// Runs the depth-limited pairing on the instance graph, so external costs ignore turns and
        /// orientation.
        /// </summary>
        public void AddExternalEdgesUsingInstanceGraph(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                     BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph,
                                     List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes,
                                     ResourceManager resources,
                                     DepthLimitedDijkstra depthLimitedDijkstra)
        {
            AddExternalEdges(instanceGraph,
                             atspGraph,
                             zigZagNodes,
                             resources,
                             depthLimitedDijkstra,
                             graphIsStreetDistanceDirectedGraph: false);
        }
        /// <summary>
        /// Same pairing as AddExternalEdgesUsingInstanceGraph, written out inline. It builds its
        /// own DepthLimitedDijkstra on the instance graph and does not search the street-distance
        /// graph at all.
        /// </summary>
        public void AddExternalEdgesQuick(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                      BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph,
                                      BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> streetDistanceDirectedGraph,
                                      List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes,
                                      ResourceManager resources)
        {

            // The search object is created once with fixed arguments and reused for every start
            // node below.
            DepthLimitedDijkstra depthLimitedDijkstra = new DepthLimitedDijkstra(instanceGraph, 50, 100, 100, ClusterOptimizationConstants.M);


            var ignoredNodes = new HashSet<ClusterOptimizationNode>();
            zigZagNodes.SelectMany(x => new List<ClusterOptimizationNode>() { x.Item2, x.Item3 }).ToList().ForEach(x =>
            ignoredNodes.Add(x));


            HashSet<ClusterOptimizationNode> atspNodes = new HashSet<ClusterOptimizationNode>(atspGraph.Vertices.Except(ignoredNodes));

            foreach (var from in atspNodes)
            {
                var timeItFrom = System.Diagnostics.Stopwatch.StartNew();

                int resourceIntersectionIdFrom = from.ReferencedNode.NodeID;
                bool isFakeStart = resourceIntersectionIdFrom == FAKE_START_NODE_ID || resourceIntersectionIdFrom == FAKE_END_NODE_ID;
                bool isFakeCompanyStart = resourceIntersectionIdFrom == ClusterOptimizationTask.FAKE_COMPANY_START_VERTEX;

                /* remap current from-node to edge-copy on which it is placed as entry node (on this one we have to start dijkstra) */
                ClusterOptimizationNode fromEntryNode = instanceGraph.Vertices.Where(x => x == from.ReferencedNode).First();

                // All targets for this start are read from this one computation.
                depthLimitedDijkstra.Compute(fromEntryNode);


                var internalNodes = new HashSet<ClusterOptimizationNode>(atspNodes);
                foreach (var to in internalNodes)
                {
                    if (from == to) continue;
                    if (atspGraph.ContainsEdge(from, to)) continue;

                    int resourceIntersectionIdTo = to.ReferencedNode.NodeID;
                    double additionalFakeCosts = 0;
                    if (isFakeStart && resourceIntersectionIdTo != FAKE_START_NODE_ID && resourceIntersectionIdTo != FAKE_END_NODE_ID)
                    {
                        additionalFakeCosts = ClusterOptimizationArcAttributes.BigMCosts;
                    }
                    else if (isFakeCompanyStart && resourceIntersectionIdTo != ClusterOptimizationTask.FAKE_COMPANY_START_VERTEX)
                    {
                        additionalFakeCosts = ClusterOptimizationArcAttributes.BigMCosts;
                    }

                    //Map internal atsp-node to node on instance graph (id for both is the intersection id)
                    var toReferencedNodeInstanceGraph = instanceGraph.Vertices.Where(x => x == to.ReferencedNode).First();

                    double additionalCostsFromTo;
                    List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> pathFromTo;
                    // As in the shared private version, no path means a plain BigMCosts edge
                    // without the fake surcharge.
                    if (!depthLimitedDijkstra.TryGetComputedPath(fromEntryNode, toReferencedNodeInstanceGraph, out pathFromTo, out additionalCostsFromTo))
                    {
                        atspGraph.AddEdge(
                                      new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                                        from,
                                        to,
                                        new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING,
                                                                             ClusterOptimizationArcAttributes.BigMCosts,
                                                                             ClusterOptimizationArcAttributes.BigMCosts)));
                    }
                    else
                    {
                        // The stored edge cost is the sum of CollectionCosts along the path, plus
                        // any fake surcharge.
                        additionalCostsFromTo = pathFromTo.Sum(x => x.Tag.CollectionCosts);

                        /* add normal dead heading edge */
                        atspGraph.AddEdge(
                        new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                            from, to, new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING, additionalCostsFromTo + additionalFakeCosts, additionalCostsFromTo + additionalFakeCosts)));
                    }
                }
                timeItFrom.Stop();
            }
            Console.WriteLine("done");
        }
        /// <summary>
        /// Turns a cyclic order of ATSP nodes back into instance edges. Gadget passages become
        /// their instance edge, whose collection type is kept, and each external jump is expanded
        /// into the street path it stands for, as driving copies. Every consecutive pair in the
        /// order, including last to first, must be an edge of the ATSP graph, or an exception is
        /// thrown.
        /// </summary>
        public List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> TransformATSPNodesInInstanceGraphEdges(List<ClusterOptimizationNode> nodes,
                                                                                               BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph,
                                                                                               BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> streetDistanceDirectedGraph,
                                                                                               BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                                                                               List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes)
        {
            var timeIt = System.Diagnostics.Stopwatch.StartNew();
            var edges = new List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();

            // Holds the three ATSP edges leaving positions i, i+1 and i+2. The second edge alone
            // decides whether a zigzag starts at i.
            TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>[] consecutiveEdges = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>[3];
            // The index moves by 1 or by 3. The loop ends as soon as it reaches or passes the
            // list's end, so a zigzag near the end can wrap past the start without processing it
            // again.
            for (int i = 0; i < nodes.Count; )
            {
                // Indexes wrap with the modulo, so the last positions look at the start of the
                // list. For example, with 4 nodes and i = 3, the edges checked are 3→0, 0→1 and
                // 1→2.
                bool atspEdge0Found = atspGraph.TryGetEdge(nodes[i], nodes[GetZeroBasedIndex(i + 1, nodes.Count)], out consecutiveEdges[0]);
                bool atspEdge1Found = atspGraph.TryGetEdge(nodes[GetZeroBasedIndex(i + 1, nodes.Count)], nodes[GetZeroBasedIndex(i + 2, nodes.Count)], out consecutiveEdges[1]);
                bool atspEdge2Found = atspGraph.TryGetEdge(nodes[GetZeroBasedIndex(i + 2, nodes.Count)], nodes[GetZeroBasedIndex(i + 3, nodes.Count)], out consecutiveEdges[2]);
                if (atspEdge0Found && atspEdge1Found && atspEdge2Found)
                {

                    // A middle edge joining a tuple's Item2 and Item3 in either direction means
                    // the tour runs m1, m2, m3, m4 or m4, m3, m2, m1 from position i. Only the
                    // entry node's reference edge is emitted, which is the forward edge from m1 or
                    // the reverse edge from m4.
                    if (zigZagNodes.Any(z => z.Item2 == consecutiveEdges[1].Source && z.Item3 == consecutiveEdges[1].Target ||
                                             z.Item2 == consecutiveEdges[1].Target && z.Item3 == consecutiveEdges[1].Source))
                    {
                        edges.Add(consecutiveEdges[0].Source.ReferenceEdge);
                        // After the skip the index lands on the gadget's other outer node, whose
                        // outgoing edge is an external one.
                        i += 3; //skip the m-verticies of a zigzag
                    }
                    else if (consecutiveEdges[0].Tag.OriginalArc != null)
                    {
                        // An edge with an original arc is a gadget traversal, so the instance edge
                        // it refers to is emitted as is, keeping its collection type.
                        edges.Add(consecutiveEdges[0].Source.ReferenceEdge);
                        i++;
                        continue;
                    }
                    else
                    {
                        // An edge without an original arc is an external jump, or the fake
                        // gadget's traversal. Its street path is computed again here to recover
                        // the edges it stands for.
                        ClusterOptimizationNode dijkstraFromEntryVertex = null;
                        ClusterOptimizationNode dijkstraToEntryVertex = null;
                        var from = consecutiveEdges[0].Source;
                        var to = consecutiveEdges[0].Target;
                        // The start and target copies are chosen with the same rules
                        // AddExternalEdges used, so the path found matches the one that was
                        // priced.
                        if (from.ReferencedNode == from.Target)
                        {
                            dijkstraFromEntryVertex = streetDistanceDirectedGraph.Vertices.Where(x =>
                                                                                       x.ReferencedNode == from.ReferencedNode
                                                                                       && x.Source == from.Source && x.Target == from.Target && x.ReferenceEdge == from.ReferenceEdge)
                                                             .First();
                        }
                        else
                        {
                            dijkstraFromEntryVertex = streetDistanceDirectedGraph.Vertices.Where(x => x.ReferencedNode == from.ReferencedNode && x.Source == from.Target && x.Target == from.Source && x.ReferenceEdge == from.ReferenceEdge).First();
                        }

                        if (to.ReferencedNode == to.Source)
                        {
                            dijkstraToEntryVertex = streetDistanceDirectedGraph.Vertices.Where(x => x.ReferencedNode == to.ReferencedNode && x.Source == to.Source && x.Target == to.Target && x.ReferenceEdge == to.ReferenceEdge).First();
                        }
                        else
                        {
                            dijkstraToEntryVertex = streetDistanceDirectedGraph.Vertices.Where(x => x.ReferencedNode == to.ReferencedNode && x.Source == to.Target && x.Target == to.Source && x.ReferenceEdge == to.ReferenceEdge).First();
                        }

                        // A fresh search runs for every external edge decoded. It uses the same
                        // weights and zero heuristic as the A* external-edge builder.
                        var shortestPath = new AStarShortestPathAlgorithm<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>(
                            streetDistanceDirectedGraph, edge => edge.Tag.DeadheadingCosts, node => 0);
                        VertexPredecessorRecorderObserver<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> predecessorRecorder = new VertexPredecessorRecorderObserver<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
                        using (predecessorRecorder.Attach(shortestPath))
                        {
                            shortestPath.Compute(dijkstraFromEntryVertex);
                        }

                        IEnumerable<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instancePath;
                        predecessorRecorder.TryGetPath(dijkstraToEntryVertex, out instancePath);

                        // Each street edge is mapped back through its endpoints' intersections.
                        // Turn edges connect two copies at the same intersection, so their lookup
                        // normally finds no instance edge and they are dropped.
                        foreach (var streetDistancePathEdge in instancePath)
                        {
                            TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> instancePathEdge;
                            if (instanceGraph.TryGetEdge(
                                streetDistancePathEdge.Source.ReferencedNode,
                                streetDistancePathEdge.Target.ReferencedNode,
                                out instancePathEdge))
                            {
                                // A driving copy of the instance edge is emitted. It keeps the
                                // road arc, so TransformEdgesToAnArcRoute records it as a
                                // non-collecting section.
                                var newEdge = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                                    instancePathEdge.Source,
                                    instancePathEdge.Target,
                                    new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING,
                                                                         instancePathEdge.Tag.CollectionCosts,
                                                                         instancePathEdge.Tag.DeadheadingCosts,
                                                                         instancePathEdge.Tag.OriginalArc
                                                                        ));
                                edges.Add(newEdge);

                            }
                        }
                        i++;

                    }
                }
                else
                {
                    // The message names the intersections of the current node's reference edge and
                    // which of the three lookups failed.
                    var msg = new StringBuilder();
                    msg.AppendLine(string.Format("nodes[i].ReferenceEdge.Source.NodeID = {0}", nodes[i].ReferenceEdge.Source.NodeID));
                    msg.AppendLine(string.Format("nodes[i].ReferenceEdge.Target.NodeID = {0}", nodes[i].ReferenceEdge.Target.NodeID));
                    msg.AppendLine(string.Format("next0Found = {0}, next1Found = {1}, next2Found = {2}", atspEdge0Found, atspEdge1Found, atspEdge2Found));

                    throw new Exception("Bei der Übersetzung von einer Knoten-Liste in Kanten konnte eine Kante nicht gefunden werden:\r\n" + msg.ToString());
                }
            }

            timeIt.Stop();



            return edges;
        }

        /// <summary>
        /// Shared decoding for the depth-limited variants. It works like the public version, except
        /// that external jumps are expanded with the supplied DepthLimitedDijkstra on the graph
        /// selected by the flag, and an unrecoverable path throws.
        /// </summary>
        private List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> TransformATSPNodesInInstanceGraphEdges(List<ClusterOptimizationNode> nodes,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> graph,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                                                                       List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes,
                                                                                       DepthLimitedDijkstra depthLimitedDijkstra,
                                                                                       bool graphIsStreetDistanceDirectedGraph)
        {
            var timeIt = System.Diagnostics.Stopwatch.StartNew();
            var edges = new List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();

            TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>[] consecutiveEdges = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>[3];
            for (int i = 0; i < nodes.Count; )
            {
                bool atspEdge0Found = atspGraph.TryGetEdge(nodes[i], nodes[GetZeroBasedIndex(i + 1, nodes.Count)], out consecutiveEdges[0]);
                bool atspEdge1Found = atspGraph.TryGetEdge(nodes[GetZeroBasedIndex(i + 1, nodes.Count)], nodes[GetZeroBasedIndex(i + 2, nodes.Count)], out consecutiveEdges[1]);
                bool atspEdge2Found = atspGraph.TryGetEdge(nodes[GetZeroBasedIndex(i + 2, nodes.Count)], nodes[GetZeroBasedIndex(i + 3, nodes.Count)], out consecutiveEdges[2]);
                if (atspEdge0Found && atspEdge1Found && atspEdge2Found)
                {

                    if (zigZagNodes.Any(z => z.Item2 == consecutiveEdges[1].Source && z.Item3 == consecutiveEdges[1].Target ||
                                             z.Item2 == consecutiveEdges[1].Target && z.Item3 == consecutiveEdges[1].Source))
                    {
                        edges.Add(consecutiveEdges[0].Source.ReferenceEdge);
                        i += 3; //skip the m-verticies of a zigzag
                    }
                    else if (consecutiveEdges[0].Tag.OriginalArc != null)
                    {
                        edges.Add(consecutiveEdges[0].Source.ReferenceEdge);
                        i++;
                        continue;
                    }
                    else
                    {
                        ClusterOptimizationNode fromEntryVertex = null;
                        ClusterOptimizationNode toEntryVertex = null;
                        var from = consecutiveEdges[0].Source;
                        var to = consecutiveEdges[0].Target;

                        if (graphIsStreetDistanceDirectedGraph)
                        {
                            if (from.ReferencedNode == from.Target)
                            {
                                fromEntryVertex = graph.Vertices.Where(x =>
                                                                           x.ReferencedNode == from.ReferencedNode
                                                                           && x.Source == from.Source && x.Target == from.Target && x.ReferenceEdge == from.ReferenceEdge)
                                                             .First();
                            }
                            else
                            {
                                fromEntryVertex = graph.Vertices.Where(x => x.ReferencedNode == from.ReferencedNode && x.Source == from.Target && x.Target == from.Source && x.ReferenceEdge == from.ReferenceEdge).First();
                            }

                            if (to.ReferencedNode == to.Source)
                            {
                                toEntryVertex = graph.Vertices.Where(x => x.ReferencedNode == to.ReferencedNode && x.Source == to.Source && x.Target == to.Target && x.ReferenceEdge == to.ReferenceEdge).First();
                            }
                            else
                            {
                                toEntryVertex = graph.Vertices.Where(x => x.ReferencedNode == to.ReferencedNode && x.Source == to.Target && x.Target == to.Source && x.ReferenceEdge == to.ReferenceEdge).First();
                            }
                        }
                        else
                        {
                            // On the instance graph both ends map to their referenced intersection
                            // vertices, so the path found there ignores turn costs.
                            fromEntryVertex = graph.Vertices.Where(x => x == from.ReferencedNode).First();
                            toEntryVertex = graph.Vertices.Where(x => x == to.ReferencedNode).First();
                        }


                        List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instancePath;
                        double additionalCostsFromTo;

                        // Uses TryGetPath instead of TryGetComputedPath, and a failure here stops
                        // decoding with an exception.
                        if (!depthLimitedDijkstra.TryGetPath(fromEntryVertex, toEntryVertex, out instancePath, out additionalCostsFromTo))
                        {
                            throw new Exception("Error while transforming ATSP Nodes back to instance graph edges (path not found)");
                        }

                        // Each path edge becomes a driving copy with the same endpoints, costs and
                        // road arc, whichever graph the path came from.
                        foreach (var instancePathEdge in instancePath)
                        {
                            if (graphIsStreetDistanceDirectedGraph)
                            {
                                var newEdge = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                                    instancePathEdge.Source,
                                    instancePathEdge.Target,
                                    new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING,
                                                                         instancePathEdge.Tag.CollectionCosts,
                                                                         instancePathEdge.Tag.DeadheadingCosts,
                                                                         instancePathEdge.Tag.OriginalArc
                                                                        ));
                                edges.Add(newEdge);
                            }
                            else
                            {
                                var newEdge = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                                    instancePathEdge.Source,
                                    instancePathEdge.Target,
                                    new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING,
                                                                         instancePathEdge.Tag.CollectionCosts,
                                                                         instancePathEdge.Tag.DeadheadingCosts,
                                                                         instancePathEdge.Tag.OriginalArc
                                                                        ));
                                edges.Add(newEdge);
                            }
                        }

                        i++;
                    }
                }
                else
                {
                    throw new Exception("Bei der Übersetzung von einer Knoten-Liste in Kanten ist, konnte eine Kante nicht gefunden werden");
                }
            }

            timeIt.Stop();



            return edges;
        }
        /// <summary>
        /// Decodes with paths searched on the instance graph. The instance graph serves both as
        /// search graph and as lookup graph.
        /// </summary>
        public List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> TransformATSPNodesInInstanceGraphEdgesUsingInstanceGraph(List<ClusterOptimizationNode> nodes,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                                                                       List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes,
                                                                                       DepthLimitedDijkstra depthLimitedDijkstra)
        {
            return TransformATSPNodesInInstanceGraphEdges(
                nodes,
                instanceGraph,
                instanceGraph,
                atspGraph,
                zigZagNodes,
                depthLimitedDijkstra,
                graphIsStreetDistanceDirectedGraph: false);

        }
        /// <summary>
        /// Decodes with paths searched on the turn-aware graph, using the same copy-matching rules
        /// as the external-edge builders.
        /// </summary>
        public List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> TransformATSPNodesInInstanceGraphEdgesUsingStreetDistanceDirectedGraph(List<ClusterOptimizationNode> nodes,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> streetDistanceDirectedGraph,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                                                                       List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes,
                                                                                       DepthLimitedDijkstra depthLimitedDijkstra)
        {
            return TransformATSPNodesInInstanceGraphEdges(
                nodes,
                streetDistanceDirectedGraph,
                instanceGraph,
                atspGraph,
                zigZagNodes,
                depthLimitedDijkstra,
                graphIsStreetDistanceDirectedGraph: true);
        }
        /// <summary>
        /// Inline decoding that builds its own DepthLimitedDijkstra on the instance graph and maps
        /// external jumps to intersection vertices. The street-distance graph passed in is not
        /// searched.
        /// </summary>
        public List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> TransformATSPNodesInInstanceGraphEdgesQuick(List<ClusterOptimizationNode> nodes,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraph,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> streetDistanceDirectedGraph,
                                                                                       BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> atspGraph,
                                                                                       List<Tuple<ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode, ClusterOptimizationNode>> zigZagNodes)
        {
            var timeIt = System.Diagnostics.Stopwatch.StartNew();
            // The search object is created with the same fixed arguments as in
            // AddExternalEdgesQuick, so decoded paths come from a search set up the same way as
            // the one used for pricing.
            DepthLimitedDijkstra depthLimitedDijkstra = new DepthLimitedDijkstra(instanceGraph, 50, 100, 100, ClusterOptimizationConstants.M);
            var edges = new List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();

            TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>[] consecutiveEdges = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>[3];
            for (int i = 0; i < nodes.Count; )
            {
                bool atspEdge0Found = atspGraph.TryGetEdge(nodes[i], nodes[GetZeroBasedIndex(i + 1, nodes.Count)], out consecutiveEdges[0]);
                bool atspEdge1Found = atspGraph.TryGetEdge(nodes[GetZeroBasedIndex(i + 1, nodes.Count)], nodes[GetZeroBasedIndex(i + 2, nodes.Count)], out consecutiveEdges[1]);
                bool atspEdge2Found = atspGraph.TryGetEdge(nodes[GetZeroBasedIndex(i + 2, nodes.Count)], nodes[GetZeroBasedIndex(i + 3, nodes.Count)], out consecutiveEdges[2]);
                if (atspEdge0Found && atspEdge1Found && atspEdge2Found)
                {

                    if (zigZagNodes.Any(z => z.Item2 == consecutiveEdges[1].Source && z.Item3 == consecutiveEdges[1].Target ||
                                             z.Item2 == consecutiveEdges[1].Target && z.Item3 == consecutiveEdges[1].Source))
                    {
                        edges.Add(consecutiveEdges[0].Source.ReferenceEdge);
                        i += 3; //skip the m-verticies of a zigzag
                    }
                    else if (consecutiveEdges[0].Tag.OriginalArc != null)
                    {
                        edges.Add(consecutiveEdges[0].Source.ReferenceEdge);
                        i++;
                        continue;
                    }
                    else
                    {

                        var from = consecutiveEdges[0].Source;
                        var to = consecutiveEdges[0].Target;

                        // Both ends are the referenced intersection vertices, found by equality
                        // with the gadget node's ReferencedNode.
                        ClusterOptimizationNode fromEntryVertex = instanceGraph.Vertices.Where(x => x == from.ReferencedNode).First();
                        ClusterOptimizationNode toEntryVertex = instanceGraph.Vertices.Where(x => x == to.ReferencedNode).First();

                        List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instancePath;
                        double additionalCostsFromTo;

                        if (!depthLimitedDijkstra.TryGetPath(fromEntryVertex, toEntryVertex, out instancePath, out additionalCostsFromTo))
                        {
                            throw new Exception("superfail");
                        }

                        foreach (var instancePathEdge in instancePath)
                        {
                            var newEdge = new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(
                                instancePathEdge.Source,
                                instancePathEdge.Target,
                                new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING,
                                                                     instancePathEdge.Tag.CollectionCosts,
                                                                     instancePathEdge.Tag.DeadheadingCosts,
                                                                     instancePathEdge.Tag.OriginalArc
                                                                    ));
                            edges.Add(newEdge);
                        }

                        i++;
                    }
                }
                else
                {
                    throw new Exception("Bei der Übersetzung von einer Knoten-Liste in Kanten ist, konnte eine Kante nicht gefunden werden");
                }
            }

            timeIt.Stop();



            return edges;
        }
        /// <summary>
        /// Converts decoded instance edges into route sections in order. Edges without a road arc,
        /// such as the fake links and synthetic reverses, leave no trace in the route.
        /// </summary>
        public ArcRoute TransformEdgesToAnArcRoute(List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> instanceGraphEdges)
        {
            var timeIt = System.Diagnostics.Stopwatch.StartNew();
            var route = new ArcRoute();
            foreach (var edge in instanceGraphEdges)
            {
                if (edge.Tag.OriginalArc != null)
                {
                    bool collect = false;
                    // Gadget edges emitted during decoding keep their single-side or zigzag type
                    // and are collected. Path expansions were typed DEADHEADING and are only
                    // driven.
                    switch (edge.Tag.CollectionType)
                    {
                        case CollectionType.DEADHEADING:
                            collect = false;
                            break;
                        case CollectionType.SINGLE_SIDE_COLLECTION:
                            collect = true;
                            break;
                        case CollectionType.ZIGZAG_COLLECTION:
                            collect = true;
                            break;
                        default:
                            collect = false;
                            break;
                    }
                    // Sections follow the order of the edge list, so the route keeps the decoded
                    // tour's sequence, including repeated arcs.
                    route.Sections.Add(new ArcRouteSection(edge.Tag.OriginalArc, collect));
                }
            }

            timeIt.Stop();

            return route;
        }
    }
}
