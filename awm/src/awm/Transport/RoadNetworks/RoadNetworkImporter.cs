/*
 * Reads a serialized network file, names the network, and rebinds each arc's begin and end to
 * intersections held by the resource manager, matched by the nearest position within the search
 * radius. Intersections from the file with no stored match nearby are first added to resources, so
 * the later lookups can find them. Arcs and their nodes then get Id -1. Two-way arcs that lack a
 * reverse are paired with an arc running the opposite way. Status and progress messages are raised
 * along the way.
 */
using System;
using System.Collections.Generic;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public class RoadNetworkImporter : Verbose
    {
        public RoadNetworkImporter()
            : base( false )
        {

        }

        public RoadNetwork Import( string serializedRoadNetworkFile, string roadNetworkName, ResourceManager resources, double intersectionSearchRadius )
        {
            OnMessageAnnounced( "Datei wird gelesen" );
            var serializer = new RoadNetworkSerializer();
            var roadNetwork = serializer.Read( serializedRoadNetworkFile );
            roadNetwork.Name = roadNetworkName;

            OnMessageAnnounced( "Kreuzungen werden importiert" );
            KDTree<Intersection> intersectionTree = KDTreeController.Instance.GetTree( resources.GetAll<Intersection>(), false );
            // Keyed by Id, so an intersection shared by several arcs is checked only once;
            // distinct objects with the same Id collapse to the first one seen.
            Dictionary<int, Intersection> intersections = new Dictionary<int, Intersection>();
            foreach (var arc in roadNetwork)
            {
                // Es kann nicht davon ausgegangen werden, dass die Ids der Intersections immer REAL sind, daher wird ueber Position vertauscht
                if (!intersections.ContainsKey( arc.Begin.Id ) )
                {
                    intersections.Add( arc.Begin.Id, arc.Begin );
                }
                if (!intersections.ContainsKey( arc.End.Id ) )
                {
                    intersections.Add( arc.End.Id, arc.End );
                }
            }
            foreach (Intersection inter in intersections.Values)
            {
                // Nearest stored intersection within the radius, or null if there is none.
                Intersection existingIntersection = GisExtensions.GetNearestPoint( inter.Position, intersectionTree.FindInRange( inter.Position, intersectionSearchRadius, true ), intersectionSearchRadius );
                if (existingIntersection == null)
                {
                    inter.Id = -1;
                    resources.Add( inter );
                }
            }
            // The tree is rebuilt so it includes the intersections just added. The old tree would
            // not contain them, and the arc lookups below would throw.
            intersectionTree = KDTreeController.Instance.GetTree(resources.GetAll<Intersection>(), false);

            OnMessageAnnounced( "Streckenabschnitte werden importiert" );
            var total = roadNetwork.Count;
            var count = 0;
            foreach (var arc in roadNetwork)
            {
                // count is incremented before reporting, so progress runs from 1 to total.
                OnProgressChanged(++count, total, true);


                arc.Id = -1;
                foreach (var node in arc.Nodes)
                {
                    node.Id = -1;
                }
                // The file's begin object is replaced by the nearest stored intersection. If none
                // lies within the radius, the import stops with an exception.
                Intersection begin = GisExtensions.GetNearestPoint(arc.Begin.Position, intersectionTree.FindInRange(arc.Begin.Position, intersectionSearchRadius, true), intersectionSearchRadius);
                if (begin == null)
                {
                    throw new Exception("Es wurde keine Kreuzung gefunden die der Koordinate im Streckennetz entspricht (" + ((LatLon)(arc.Begin.Position)).ToString());
                }
                else
                {
                    arc.Begin = begin;
                }
                // Same lookup for the end, with the same radius and the same exception when
                // nothing is found.
                Intersection end = GisExtensions.GetNearestPoint(arc.End.Position, intersectionTree.FindInRange(arc.End.Position, intersectionSearchRadius, true), intersectionSearchRadius);
                if (end == null)
                {
                    throw new Exception("Es wurde keine Kreuzung gefunden die der Koordinate im Streckennetz entspricht (" + ((LatLon)(arc.End.Position)).ToString());
                }
                else
                {
                    arc.End = end;
                }
            }

            // Runs after rebinding, so both arcs of a pair now end on the shared stored
            // intersections. The link is set on both sides.
            foreach (var edge in roadNetwork)
            {
                if (!edge.IsOneway && edge.Reverse == null)
                {
                    var reverse = roadNetwork.WithIntersections(edge.End, edge.Begin);
                    if (reverse != null)
                    {
                        edge.Reverse = reverse;
                        reverse.Reverse = edge;
                    }
                }
            }

            OnMessageAnnounced( "Streckennetz wurde importiert" );

            return roadNetwork;
        }
    }
}
