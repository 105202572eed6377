using System;
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISRuntime.Geometry;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data.Collections;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public class RoadNetworkHelper
    {
        /// <summary>
        /// Bildet den Durchschnitt der angebenen Bogen.
        /// </summary>
        /// <param name="edges">Die Bogen, von denen der Durchschnitt gebildet werden sollen.</param>
        /// <param name="network">The Network with the arcs.</param>
        /// <returns>Einen Bogen, der dem Durchschnitt der angegebenen Bogen entspricht.</returns>
        public static Arc Concat( IList<Arc> edges, Network network )
        {
            if (edges.Count < 2)
            {
                throw new Exception( "Es müssen mindestens zwei Streckenabschnitte in der Sequenz enthalten sein" );
            }

            if (!IsSequence( edges ))
            {
                throw new Exception( "Die übergebene Liste muss eine sortierte Streckensequenz sein." );
            }

            var begin = edges[0].Begin;
            var end = edges.Last().End;
            var type = edges[0].Type;
            var isOneway = edges[0].IsOneway;
            // The result takes its network id from the first edge only.
            var idRoadNetwork = edges[0].IdRoadNetwork;

            foreach (var edge in edges)
            {
                if (edge.Type != type)
                {
                    throw new Exception( "Die übergebene Streckensequenz enthält unterschiedliche Streckentypen die nicht vereint werden können." );
                }

                if (edge.IsOneway != isOneway)
                {
                    throw new Exception( "Die übergebene Streckensequenz enthält unterschiedliche Einbahnmarkierungen die nicht vereint werden können." );
                }
            }

            // now we know we can concat these arcs!
            var result = new Arc() { Begin = begin, End = end, Type = type, IsOneway = isOneway, IdRoadNetwork = idRoadNetwork };

            // validate that there is no other edge that uses the middle crossings
            var intersections = new List<Intersection>();
            foreach (var edge in edges)
            {
                intersections.Add( edge.Begin );
                intersections.Add( edge.End );
            }
            // Removes only the first occurrence each time, so a begin or end that also shows up
            // inside the sequence is still checked.
            intersections.Remove( result.Begin );
            intersections.Remove( result.End );

            foreach (var intersection in intersections)
            {
                foreach (var edge in network.WithIntersection( intersection ))
                {
                    // Arcs of the sequence and their reverse arcs may use the inner crossings; any
                    // other arc makes the join fail.
                    if (!Contains( edges, edge, true ))
                    {
                        throw new Exception( "Ein weiterer Streckenabschnitt verwendet eine Kreuzung aus der Streckensequenz. Dieser Streckenabschnitt würde durch die Vereinigung unbrauchbar" );
                    }
                }
            }

            if (result.IsLoop())
            {
                throw new Exception( "Das Resultat dieser Verkettung wäre eine Schleife. Schleifen sind nicht zulässig." );
            }
            else
            {
                //ok...lets merge it
                foreach (var edge in edges)
                {
                    // Inner nodes of the edges are copied in order; each former crossing becomes a
                    // new waypoint node after that edge's nodes.
                    foreach (var node in edge.Nodes)
                    {
                        result.Nodes.Add( node );
                    }

                    var nodeBeforeCrossing = result.Nodes.Last();
                    var newCrossingNode = new Node( edge.End.Position, PointBaseType.WEGPUNKT );
                    result.Nodes.Add( newCrossingNode );
                    // Moves the new waypoint together with the node before it by half the
                    // configured road size.
                    GeographicHelper.Shift( new List<Node>( new[] { nodeBeforeCrossing, newCrossingNode } ), PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize / 2.0 );
                }

                // Drops the waypoint added after the last edge, because that position is the
                // result's End intersection.
                result.Nodes.RemoveAt( result.Nodes.Count - 1 );
                return result;
            }
        }


        /// <summary>
        /// Concatenates arcs that fulfill specific conditions in this RoadNetwork. <see cref="Concat"/>
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="maxEdgeLength"></param>
        public static void ConcatAutomatically(Network graph, double maxEdgeLength)
        {
            // The intermediate list is built twice from the same graph, so every intermediate
            // comes up twice in the loop; a pass that finds its arcs merged already skips it.
            var intermediates = GetIntermediates(graph).ToList();
            intermediates.AddRange( GetIntermediates( graph ) );

            foreach(var intermediate in intermediates)
            {
                // only arcs that are unique and without reverse arcs
                var arc1 = graph.WithEndIntersection(intermediate).LastOrDefault();
                var arc2 = graph.WithBeginIntersection(intermediate).LastOrDefault();

                if (arc1 == null || arc2 == null)
                {
                    continue;
                }

                if (arc1.Type != arc2.Type)
                {
                    continue;
                }

                // do not concat arcs that produce a loop
                if (graph.WithIntersections(arc1.Begin, arc2.End) != null)
                {
                    continue;
                }

                var createdArc = Concat(new List<Arc>() {arc1, arc2}, graph);
                // An arc that already runs the opposite way is linked as the reverse of the new
                // arc.
                var reverseArc = graph.WithIntersections(createdArc.End, createdArc.Begin);
                if (reverseArc != null)
                {
                    createdArc.Reverse = reverseArc;
                    reverseArc.Reverse = createdArc;
                }

                graph.Remove(arc1);

                if (arc1.Reverse != null)
                {
                    graph.Remove(arc1.Reverse);
                }

                graph.Remove(arc2);

                if (arc2.Reverse != null)
                {
                    graph.Remove(arc2.Reverse);
                }

                graph.Add(createdArc);
            }
        }

        /// <summary>
        /// Gets intermediates within the graph. 
        /// </summary>
        /// <param name="graph"></param>
        /// <returns></returns>
        public static IReadOnlyCollection<Intersection> GetIntermediates(Network graph)
        {
            var intermediates = new List<Intersection>();
            foreach (var intersection in graph.GetIntersections(false))
            {
                // must not have multiple incoming or outgoing arcs, these are crossings or the end of a network
                if (graph.WithBeginIntersection(intersection).Count() != graph.WithEndIntersection(intersection).Count())
                {
                    continue;
                }

                // must have exactly one other intersection on either side
                if (GetNumberOfNeighbours(intersection, graph) != 2)
                {
                    continue;
                }

                intermediates.Add(intersection);
            }

            return intermediates;
        }

        /// <summary>
        /// Gets the number of neighbours for a given intersection. Neighbours are all intersections that are connected
        /// to the given intersection.
        /// </summary>
        /// <param name="intersection"></param>
        /// <param name="graph"></param>
        /// <returns></returns>
        public static int GetNumberOfNeighbours(Intersection intersection, Network graph)
        {
            // Only outgoing arcs are counted; neighbours reached solely by incoming arcs do not
            // count.
            IList<Intersection> neighbours = new List<Intersection>();

            foreach (var arc in graph.WithBeginIntersection(intersection))
            {
                if (!neighbours.Contains(arc.End))
                {
                    neighbours.Add(arc.End);
                }
            }

            return neighbours.Count;
        }

        /// <summary>
        /// Stellt sicher, dass die angegebenen Bogen als sortierte Folge vorliegen.
        /// </summary>
        /// <param name="edges">Die Folge der Strecken die zu prüfen ist.</param>
        /// <returns>Wahr wenn die Bogen eine Sortierte Folge enthalten.</returns>
        public static bool IsSequence( IList<Arc> edges )
        {
            if (edges.Count == 0)
            {
                return false;
            }

            // Compares intersections with reference equality through the Node type, so equal
            // positions held in separate objects break the sequence.
            Node lastStation = edges[0].End;

            for (int i = 1; i < edges.Count; i++)
            {
                if (edges[i].Begin != lastStation)
                {
                    return false;
                }

                lastStation = edges[i].End;
            }

            return true;
        }

        /// <summary>
        /// Prüft die vorhandenen Arc-Reverse-Beziehungen
        /// </summary>
        /// <param name="edges"></param>
        /// <param name="edge"></param>
        /// <param name="includeReverseEdges"></param>
        /// <returns></returns>
        public static bool Contains( IList<Arc> edges, Arc edge, bool includeReverseEdges )
        {
            if (includeReverseEdges)
            {
                var resultingCollection = new List<Arc>( edges );
                foreach (var otherEdge in edges)
                {
                    if (otherEdge.Reverse != null)
                    {
                        resultingCollection.Add( otherEdge.Reverse );
                    }
                }
                return resultingCollection.Contains( edge );
            }
            else
            {
                return edges.Contains( edge );
            }
        }


        /// <summary>
        /// Erstellt Freigabestellen nahe der Start- bzw. der Endstelle
        /// </summary>
        /// <param name="arc"></param>
        /// <param name="anchorNodeDistance"></param>
        /// <param name="createAnchorsAfterBegin"></param>
        /// <param name="createAnchrosBeforeEnd"></param>
        public static void CreateAnchorNodes(Arc arc, int anchorNodeDistance, bool createAnchorsAfterBegin = true, bool createAnchrosBeforeEnd = true)
        {
            var distanceSummaried = createAnchorsAfterBegin ? anchorNodeDistance : 0;
            distanceSummaried += createAnchrosBeforeEnd ? anchorNodeDistance : 0;

            if (arc.GetLength(DistanceUnit.METERS) <= distanceSummaried)
            {
                // Integer division: a distance of 1 becomes 0 and no anchors are made.
                anchorNodeDistance = anchorNodeDistance / 2;
            }

            if (anchorNodeDistance != 0 && (createAnchorsAfterBegin | createAnchrosBeforeEnd))
            {
                var nodes = arc.GetAllNodes(true);

                if (createAnchorsAfterBegin)
                {
                    // A NaN heading, for example when the first two positions coincide, skips that
                    // anchor.
                    double heading = MathUtil.GetHeading(nodes[0].Position, nodes[1].Position);
                    if (!double.IsNaN(heading))
                    {
                        LatLon pos = MathUtil.MoveAhead(arc.Begin.Position, heading, anchorNodeDistance, DistanceUnit.METERS);
                        // Nodes holds only inner points, so index 0 is the first node after Begin.
                        arc.Nodes.Insert(0, new Node(pos));
                    }
                }

                if (createAnchrosBeforeEnd)
                {
                    // Heading from End back toward the node before it, so the anchor lies on the
                    // arc inside End.
                    double heading = MathUtil.GetHeading(arc.End.Position, nodes[nodes.Count - 2].Position);
                    if (!double.IsNaN(heading))
                    {
                        LatLon pos = MathUtil.MoveAhead(arc.End.Position, heading, anchorNodeDistance, DistanceUnit.METERS);
                        arc.Nodes.Add(new Node(pos));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nearest segment to the given position. A default maxDistance will be considered.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="candidates"></param>
        /// <param name="nearest">field whose arc contains the returned nodes</param>
        /// <returns></returns>
        public static ValuePair<Node, Node> GetNearestSegment(LatLon position, IEnumerable<Arc> candidates, double maxDistance, out Arc nearest)
        {
            BoundingBox bounds;
            // double.MaxValue skips building a box around the position and uses the world bounds.
            if (maxDistance == double.MaxValue)
            {
                // dieser Wert wird erheblich schneller als der vorherige behandelt
                // es handelt sich hierbei um unbestimmt große Strecken.
                bounds = BoundingBox.WorldBounds;
            }
            else
            {
                bounds = position.CreateBoundingBox(maxDistance,maxDistance);
            }

            double minDistance = double.MaxValue;
            nearest = null;
            ValuePair<Node, Node> nearestSegment = new ValuePair<Node, Node>();
            foreach (Arc arc in candidates)
            {
                // The bounding-box test cheaply leaves out arcs far from the position before any
                // segment distances are measured.
                if (arc.GetBoundingBox().Intersects(bounds))
                {
                    List<Node> nodes = arc.GetAllNodes(true);

                    // GetAllNodes(true) yields the point list that the segments are taken from,
                    // one segment for each pair of consecutive points.
                    for (int i = 0; i < nodes.Count - 1; i++)
                    {
                        double bearing;
                        double distance = MathUtil.QuickDistanceFromPointToLine(position, nodes[i].Position, nodes[i + 1].Position, DistanceUnit.METERS, out bearing);
                        if (distance <= minDistance && distance <= maxDistance)
                        {
                            minDistance = distance;
                            nearestSegment = new ValuePair<Node, Node>(nodes[i], nodes[i + 1]);
                            nearest = arc;
                        }
                    }
                }
            }

            return nearestSegment;
        }

        /// <summary>
        /// Returns the nearest segment to the given Position.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="maxDistance"></param>
        /// <returns></returns>
        public static ValuePair<Node, Node> GetNearestSegment(LatLon position, Arc candidate, double maxDistance)
        {
            var list = new List<Arc>() {candidate};
            Arc nearest;
            return GetNearestSegment(position, list, maxDistance, out nearest);
        }

        /// <summary>
        /// Gets the nearest node of the segment regarding the given position
        /// </summary>
        /// <param name="position"></param>
        /// <param name="segment"></param>
        /// <returns></returns>
        public static Node ClosestPointTo(LatLon position, ValuePair<Node, Node> segment)
        {
            return new Node(MathUtil.ClosestPoint(position, segment.First.Position, segment.Second.Position));
        }

        public static void AddNodeAfter(Node start, Node toAdd, Arc onArc)
        {
            // When start is not on the arc, IndexOf gives -1 and the node is inserted at the
            // front.
            var index = onArc.Nodes.IndexOf(start) + 1;
            onArc.Nodes.Insert(index, toAdd);
        }

        public static void RemoveUnsavedNodes(RoadNetwork graph)
        {
            foreach (var arc in graph)
            {
                var i = 0;
                while (i < arc.Nodes.Count)
                {
                    // An Id of -1 marks nodes that have not been saved; the importer sets this
                    // value as well.
                    if (arc.Nodes[i].Id == -1)
                    {
                        // Index is not advanced after a removal, so the next node that slides into
                        // slot i is checked.
                        arc.Nodes.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each intersection to its outgoing arcs. End intersections are added as keys too, so
        /// dead ends show up with an empty list.
        /// </summary>
        public static Dictionary<Intersection, List<Arc>> GetConnectionsMatrix(IEnumerable<Arc> arcs, bool useDisabledArcs = false)
        {
            Dictionary<Intersection, List<Arc>> result = new Dictionary<Intersection, List<Arc>>();

            IEnumerable<Arc> arcsToUse;
            if (useDisabledArcs)
            {
                // ToList takes a copy; the filtered branch stays lazy and is enumerated once
                // below.
                arcsToUse = arcs.ToList();
            }
            else
            {
                arcsToUse = arcs.Where(a => !a.IsDisabled);
            }

            foreach (Arc arc in arcsToUse)
            {
                if (!result.ContainsKey(arc.Begin))
                {
                    result.Add(arc.Begin, new List<Arc>());
                }

                if (!result.ContainsKey(arc.End))
                {
                    result.Add(arc.End, new List<Arc>());
                }

                if (!result[arc.Begin].Contains(arc))
                {
                    result[arc.Begin].Add(arc);
                }
            }

            return result;
        }

        public static void SetDeadEndsBackwardsPreferred(RoadNetwork network)
        {
            foreach (var arc in network)
            {
                if (arc.Reverse != null)
                {
                    // Dead end here means two or fewer arcs at End, which is the arc and its
                    // reverse alone.
                    if (network.WithIntersection(arc.End).Count() <= 2)
                    {
                        arc.IsBackwardsPreferred = true;
                    }
                }
            }
        }

        #region LOOPS
        /// <summary>
        /// Löscht alle leeren Loops (Loop ohne Zwischenstationen!) aus dem Netz
        /// </summary>
        /// <param name="roadNetwork"></param>
        /// <returns>Anzahl der gelöschten Loops (incl. Reverse Arcs)</returns>
        public static int DeleteEmptyLoops(RoadNetwork roadNetwork, bool mustBeEmpy = false)
        {
            List<Arc> loopsToDelete = new List<Arc>();
            foreach (var arc in roadNetwork)
            {
                if (arc.IsLoop())
                {
                    // Reads as (mustBeEmpy && no nodes) || !mustBeEmpy, since && binds tighter
                    // than ||.
                    if (mustBeEmpy && arc.Nodes.Count == 0 || !mustBeEmpy)
                    {
                        loopsToDelete.Add(arc);
                        if (arc.Reverse != null && !loopsToDelete.Contains(arc.Reverse))
                        {
                            loopsToDelete.Add(arc.Reverse);
                        }
                    }
                }
            }

            roadNetwork.Remove(loopsToDelete);

            return loopsToDelete.Count;
        }

        #endregion

        /// <summary>
        /// Execute a method on all arcs passed through a given region.
        /// </summary>
        /// <param name="network"></param>
        /// <param name="region"></param>
        /// <param name="action"></param>
        /// <returns>Number of arcs that were affected.</returns>
        public static int ForArcsInRegion(RoadNetwork network, GeographicRegion region, Action<Arc> action)
        {
            var affectedArcs = 0;
            var polygon = new ArcGis.Objects.Polygon(region.GetCoordinates().Select<LatLon, ArcGis.Objects.MapPoint>(c => new PointObject(c).Location));

            foreach (Arc arc in network)
            {
                var polyline = new ArcGis.Objects.Polyline(arc.GetCoordinates().Select<LatLon, ArcGis.Objects.MapPoint>(c => new PointObject(c).Location));
                if (!arc.IsOneway && ArcGisHelper.Intersects(polyline, polygon))
                {
                    action(arc);
                    affectedArcs++;
                }
            }

            return affectedArcs;
        }
    }
}
