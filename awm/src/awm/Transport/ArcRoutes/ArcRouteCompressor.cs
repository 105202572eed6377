/*
 * Builds a new route from an existing one by copying every section with new arcs, intersections
 * and nodes, so the input route is left unchanged. Sections shorter than a minimum length in
 * metres are then merged into a neighbour with the same demand and direction. Merging with the
 * previous section is tried first, then with the following one. After a successful merge the same
 * index is checked again, so a section that is still too short keeps absorbing the sections that
 * follow it.
 */
using System;
using System.Linq;
using zalnetec.awm.Transport.Intersections;
using Zennetia.SyraLor;
using zalnetec.awm.Transport.RoadNetworks;

namespace zalnetec.awm.Transport.ArcRoutes
{
    public class ArcRouteCompressor
    {
        public ArcRoute Compress(ArcRoute route, double minSectionLength)
        {
            ArcRoute newRoute = new ArcRoute();
            newRoute.Name = route.Name;
            newRoute.Description = route.Description;
            newRoute.IdCluster = route.IdCluster;

            // Streckenabschnitte der Tour kopieren
            // Nodes der Kanten werden generiert dh ID=-1
            foreach (ArcRouteSection section in route.Sections)
            {
                ArcRouteSection newSection = new ArcRouteSection();
                newSection.Demand = section.Demand;
                newSection.IsBackwards = section.IsBackwards;

                newSection.Name = section.Name;

                newSection.Arc = new RoadNetworks.Arc();
                // The Intersection copy constructor gives fresh objects, so the merges below,
                // which edit the new arcs, leave the source route's intersections alone.
                newSection.Arc.Begin = new Intersection(section.Arc.Begin);
                newSection.Arc.End = new Intersection(section.Arc.End);

                foreach (Node n in section.Arc.Nodes)
                {
                    Node newNode = new Node(n.Position, n.Type);
                    
                    newNode.Name = n.Name;
                    newNode.Comment = n.Comment;
                    
                    newSection.Arc.Nodes.Add(newNode);
                }

                newRoute.Sections.Add(newSection);
            }

            // Die Strecke auf Segmente prüfen
            // und die zusammenfügen welche zu kurz sind
            for (int i = 0; i < newRoute.Sections.Count; )
            {
                if (newRoute.Sections[i].Arc.GetLength(DistanceUnit.METERS) < minSectionLength)
                {
                    if (MergeWithPrevious(newRoute, i))
                    {
                        continue;
                    }
                    if (MergeWithFollowing(newRoute, i))
                    {
                        continue;
                    }
                }
                i++;
            }

            return newRoute;
        }

        private bool MergeWithPrevious(ArcRoute route, int index)
        {
            // Index 0 has no predecessor. Demand must match here, and MergeWith also requires the
            // same direction.
            if (index != 0 && index < route.Sections.Count && route.Sections[index].Demand == route.Sections[index - 1].Demand)
            {
                ArcRouteSection current = route.Sections[index];
                ArcRouteSection last = route.Sections[index - 1];
               
                if (this.MergeWith(last, current))
                {
                    route.Sections.RemoveAt(index);
                    return true;
                }
            }

            return false;
        }

        private bool MergeWithFollowing(ArcRoute route, int index)
        {
            // The last section has no follower, so index must be below Count-1.
            if (index >= 0 && index < route.Sections.Count - 1 && route.Sections[index].Demand == route.Sections[index + 1].Demand)
            {
                ArcRouteSection current = route.Sections[index];
                ArcRouteSection next = route.Sections[index + 1];

                if (this.MergeWith(current, next))
                {
                    route.Sections.RemoveAt(index + 1);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends second onto first: a waypoint at second's Begin position, then second's nodes,
        /// then second's End as the new end. Collection-type nodes of a non-demand second section
        /// become plain waypoints at the same position, and all other nodes are added as the same
        /// objects. It returns false without changes when demand or direction differ, or when
        /// either section is null.
        /// </summary>
        private bool MergeWith(ArcRouteSection first, ArcRouteSection second)
        {
            if (first != null && second != null && first.Demand == second.Demand && first.IsBackwards == second.IsBackwards)
            {
                // den ersten machen wir mal größer
                first.Arc.End = null;

                // Collectoinpoints vom ersten erhalten
                // vom zweiten nur wenn es SP ist und umgewandelt werden muss
                // Die Nodes der letzten (geschlossenen Kante) vom zweiten hinzufügen
                first.Arc.Nodes.Add(new Node(second.Arc.Begin.Position, PointBaseType.WEGPUNKT));
                foreach (Node n in second.Arc.Nodes)
                {
                    // Nur nicht SP
                    // Wenn es nicht Sammelstreckenteil ist kann es umgewandet werden und damit enfernt.
                    if (!second.Demand && PointBaseTypes.Collection.Contains(n.Type))
                    {
                        first.Arc.Nodes.Add(new Node(n.Position, PointBaseType.WEGPUNKT));
                    }
                    else //ansonsten eins zu eins hinzufügen
                    {
                        first.Arc.Nodes.Add(n);
                    }
                }
                first.Arc.End = second.Arc.End;

                return true;
            }

            return false;
        }
    }
}
