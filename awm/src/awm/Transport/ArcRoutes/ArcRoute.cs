/*
 * Models a route as an ordered, bindable list of sections, each holding an arc, a demand flag and
 * a direction. Geometry, length, node and collection-point queries all walk that list in route
 * order. Editing methods such as Insert, Add, Remove, Trim and Connect change the list in place.
 * Because the Sections setter subscribes to ListChanged, each such change flags dirty components
 * and raises a Sections property change. Demand-based counts go through
 * GetRouteSectionsWithDemand, and scenario lookups map collection points to arcs or nodes through
 * the scenario passed in.
 */
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Zennetia.SyraLor;
using Arc = zalnetec.awm.Transport.RoadNetworks.Arc;

namespace zalnetec.awm.Transport.ArcRoutes
{
    /// <summary>
    /// Eine Tour aus einzelnen Abschnitten
    /// </summary>
    [Serializable()]
    [FriendlyName("Die", "Route", "Die", "Routen")]
    public class ArcRoute : LineObject
    {
        /// <summary>
        /// Starts at -1 and changes only through the IdCluster setter.
        /// </summary>
        private int idCluster = -1;
        private string description;
        private BindingList<ArcRouteSection> sections;
        private string groupName = string.Empty;

        public ArcRoute()
        {
            // Going through the setter rather than the field hooks the list's ListChanged event,
            // so later section edits mark the route dirty.
            Sections = new BindingList<ArcRouteSection>();
        }

        /// <summary>
        /// Only Name, with the "Kopie von " prefix, and the sections are taken from the source.
        /// Description, IdCluster and GroupName keep their defaults. Each section is a new object
        /// made by the ArcRouteSection copy constructor.
        /// </summary>
        public ArcRoute(ArcRoute route)
        {
            Name = "Kopie von " + route.Name;
            this.Sections = new BindingList<ArcRouteSection>();
            
            foreach (ArcRouteSection section in route.Sections)
            {
                // Adding through the field reaches the same list the setter subscribed to, so each
                // add still raises ListChanged.
                sections.Add(new ArcRouteSection(section));
            }
        }

        #region Getters/Setters
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                // SetDirty is given the old and the new value, so it has to run before the field
                // is overwritten.
                SetDirty(description, value);
                description = value;

                OnPropertyChanged("Description");
            }
        }

        [Browsable(false)]
        public int IdCluster
        {
            get { return idCluster; }
            set
            {
                SetDirty(idCluster, value);
                idCluster = value;

                OnPropertyChanged("IdCluster");
            }
        }

       
        /// <summary>
        /// Liste der Streckenabschnitte, die sequentiell abzufahren sind
        /// </summary>
        [Browsable(false)]
        public BindingList<ArcRouteSection> Sections
        {
            get
            {
                return sections;
            }
            set
            {
                // The value must not be null, because the subscription below dereferences it.
                sections = value;
                HasDirtyComponents = true;

                sections.ListChanged += decoratedListChanged;

                OnPropertyChanged("Sections");
            }
        }

        /// <summary>
        /// Runs on every change the current section list reports. It does not inspect the change;
        /// it only flags dirty components and notifies listeners.
        /// </summary>
        private void decoratedListChanged(object sender, ListChangedEventArgs args)
        {
            HasDirtyComponents = true;
            OnPropertyChanged("Sections");
        }

        public string GroupName
        {
            get { return groupName; }
            set
            {
                SetDirty(groupName, value);
                groupName = value;

                OnPropertyChanged("GroupName");
            }
        }
        #endregion Getters/Setters

        /// <summary>
        /// Concatenates each section's coordinates in route order without removing repeats. An
        /// empty route yields an empty list.
        /// </summary>
        public override List<LatLon> GetCoordinates()
        {
            List<LatLon> coordinates = new List<LatLon>();

            foreach (ArcRouteSection section in sections)
            {
                coordinates.AddRange(section.GetCoordinates());
            }

            return coordinates;
        }

        [DisplayName("Sammelstreckenabschnitte")]
        [Category("Sammelinformationen")]
        [Description("Anzahl der Kanten die eine Sammelverpflichtung haben")]
        public int CollectionSections
        {
            get
            {
                // Counts sections, not distinct arcs, so an arc driven twice with demand counts
                // twice.
                return GetRouteSectionsWithDemand(true).Count();
            }
        }

        [DisplayName("Sammelstellen")]
        [Category("Sammelinformationen")]
        [Description("Die Anzahl der Sammelstellen auf allen Sammelstrecken")]
        public int CollectionPoints
        {
            get
            {
                IList<Node> collectionPointNodes = new List<Node>();

                IEnumerable<ArcRouteSection> routeSections = GetRouteSectionsWithDemand(true);
                
                foreach (ArcRouteSection routeSection in routeSections)
                {
                    // nur DISTINCT
                    collectionPointNodes.AddRange(routeSection.Arc.Nodes.WithPointBaseTypes(PointBaseTypes.Collection).ToList());
                }

                // Distinct relies on Node equality, so a collection point on an arc crossed by
                // several demand sections is counted once.
                return collectionPointNodes.Distinct().Count();
            }
        }

        [DisplayName("Länge (km)")]
        [Category("Allgemeine Informationen")]
        [Description("Die Länge der Route in Kilometer")]
        public override double GetLength(DistanceUnit unit = DistanceUnit.KILOMETERS, bool considerAltitude = false)
        {
            // Adds up the arc length of every section, so an arc driven more than once counts each
            // time. The unit and the altitude flag are passed straight to Arc.GetLength.
            double length = 0.0;

            foreach (ArcRouteSection section in Sections)
            {
                length += section.Arc.GetLength(unit, considerAltitude);
            }
            return length;
        }

        /// <summary>
        /// Compares arcs with Equals, whereas HasDemand uses the == operator.
        /// </summary>
        public bool Contains(Arc edge)
        {
            foreach (ArcRouteSection section in Sections)
            {
                if (section.Arc.Equals(edge))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first demand section whose arc is among the arcs the scenario links to the
        /// collection point, or null. GetLinkedArcs is called again for every section.
        /// </summary>
        public ArcRouteSection GetSection(CollectionPoint cp, Scenario scenario)
        {
            foreach (ArcRouteSection section in sections)
            {
                if (section.Demand && scenario.GetLinkedArcs(cp).Contains(section.Arc))
                {
                    return section;
                }
            }
            return null;
        }

        /// <returns>Ist die Kante enthalten?</returns>
        public bool Remove(Arc edge)
        {
            // i only advances when nothing was removed, because RemoveAt shifts the next section
            // into position i, and every occurrence is removed. Example with [A,B,A] and edge A:
            // i=0 removes A, giving [B,A]; B is kept, i=1; then A is removed, giving [B].
            bool edgeWasRemoved = false;

            for (int i = 0; i < sections.Count; )
            {
                if (Sections[i].Arc.Equals(edge))
                {
                 
                    sections.RemoveAt(i); 
                    edgeWasRemoved = true;

                    continue;
                }
                i++;
            }

            return edgeWasRemoved;
        }

        /// <summary>
        /// Counts how many sections drive the arc, comparing with Equals.
        /// </summary>
        public int Count(Arc edge)
        {
            int count = 0;

            foreach (ArcRouteSection section in Sections)
            {
                if (section.Arc.Equals(edge))
                {
                    count++;
                }
            }

            return count;
        }


        /// <summary>
        /// Sets Demand to false on every section and leaves the arcs and their order unchanged.
        /// </summary>
        public void ClearDemands()
        {
            foreach (ArcRouteSection section in sections)
            {
                section.Demand = false;
            }
        }

        
        /// <summary>
        /// Returns a lazy filter over the live list, so enumerating it after the route has changed
        /// reflects the new sections.
        /// </summary>
        public IEnumerable<ArcRouteSection> GetRouteSectionsWithDemand(bool demand)
        {
            return sections.Where(rs => rs.Demand == demand);
        }

        /// <summary>
        /// Collects the nodes of every section's arc in route order and keeps only the first
        /// occurrence of each. The List.Contains check makes this quadratic in the number of nodes.
        /// </summary>
        public IList<Node> GetAllNodes(bool includeIntersections = true)
        {
            List<Node> nodes = new List<Node>();

            foreach (ArcRouteSection section in Sections)
            {
                IList<Node> arcNodes = section.Arc.GetAllNodes(includeIntersections);

                foreach (Node n in arcNodes)
                {
                    if (!nodes.Contains(n))
                    {
                        nodes.Add(n);
                    }
                }
            }
            return nodes;
        }

        public override BoundingBox GetBoundingBox()
        {
            // Uses GetAllNodes with its default, so intersections are included in the box.
            return new BoundingBox(GetAllNodes().GetCoordinates().ToList().ToArray());
        }

        public override Envelope Extent
        {
            get
            {
                return this.GetAllNodes().Extent();
            }
        }

        public override string ToString()
        {
            // Shows the name and the section count, e.g. a route named Tour 1 with 12 sections
            // gives "Tour 1 [12]".
            return string.Format("{0} [{1}]", Name, sections.Count);
        }


        /// <summary>
        /// Compares arcs with ==. The result is true only if a section on that arc also carries
        /// demand.
        /// </summary>
        public bool HasDemand(Arc edge)
        {
            foreach (ArcRouteSection section in Sections)
            {
                if (section.Arc == edge && section.Demand)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fügt einen Abschnitt in der bevorzugten Richtung der Kante ein
        /// </summary>
        public ArcRouteSection Insert(Arc arc, bool demand, int index)
        {
            // The direction comes from the arc's IsBackwardsPreferred flag.
            return this.Insert(arc, demand, arc.IsBackwardsPreferred, index);
        }

        public ArcRouteSection Insert(Arc arc, bool demand, bool isBackwards, int index)
        {
            ArcRouteSection section = new ArcRouteSection();

            section.Arc = arc;
            section.Demand = demand;
            section.IsBackwards = isBackwards;

            // index follows BindingList.Insert: values 0 to Count are valid, and Count appends.
            Sections.Insert(index, section);
            return section;

        }

        /// <summary>
        /// For each consecutive pair where the first arc's End is not the next arc's Begin, inserts
        /// the shortest path between them as non-demand sections. Example: [A,B] with path [P,Q]
        /// sets i to 1 and inserts P, then sets i to 2 and inserts Q, giving [A,P,Q,B]. The loop's
        /// own i++ then moves to 3, past Count-1, so the join between Q and B is not compared
        /// again.
        /// </summary>
        public bool Connect(Algorithms.Routing.IShortestPath shortestPath)
        {
            bool hasChanged = false;
            for (int i = 0; i < Sections.Count - 1; i++)
            {
                if (Sections[i].Arc.End != Sections[i + 1].Arc.Begin)
                {
                    IList<Arc> connectionPath = shortestPath.Get(Sections[i].Arc.End, Sections[i + 1].Arc.Begin);
                    foreach (Arc arc in connectionPath)
                    {
                        i = i + 1; // Damit die Position stimmt. 
                        Insert(arc, false, i);
                        hasChanged = true;
                    }
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Counts positions where a section is directly followed by the reverse of its arc. It only
        /// counts them where network.WithBeginIntersection returns more than one item for the
        /// turning intersection.
        /// </summary>
        public int GetUTurnCount(Network network)
        {
            int count = 0;
            for (int i = 0; i < Sections.Count - 1; i++)
            {
                if (sections[i+1].Arc == sections[i].Arc.Reverse)
                {
                    // Wenn eine Strecke auf der gleichen Seite gefahren wird
                    if (network.WithBeginIntersection(sections[i].Arc.End).Count() > 1)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the first index whose arc Equals the given one, or -1.
        /// </summary>
        public int IndexOf(Arc arc)
        {
            for (int i = 0; i < Sections.Count; i++)
            {
                if (sections[i].Arc.Equals(arc))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// i stays 0, so leading non-demand sections are removed until a demand section comes
        /// first. Trailing non-demand sections are then removed from the end, and non-demand
        /// sections in between stay. If no section has demand, the first loop empties the list and
        /// the second does nothing.
        /// </summary>
        public void Trim()
        {
            int i = 0;
            while (i < Sections.Count) // Anfang kürzen
            {
                if (Sections[i].Demand)
                {
                    break;
                }
                else
                {
                    Sections.RemoveAt(i);
                }
            }
            
            while (Sections.Count > 0) // Ende kürzen
            {
                if (Sections.Last().Demand)
                {
                    break;
                }
                else
                {
                    Sections.RemoveAt(Sections.Count - 1);
                }
            }
        }

        /// <summary>
        /// True when every consecutive pair of arcs has connection attributes. An empty or
        /// single-section route is true.
        /// </summary>
        public bool HasCompleteTurns
        {
            get
            {
                for (int i = 0; i < Sections.Count - 1; i++)
                {
                    if (Sections[i].Arc.GetConnectionAttributes(Sections[i + 1].Arc) == null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Testet ob zwischen der vorhandenen Kante am Index
        /// und der otherArc eine Verbindung existiert
        /// </summary>
        public bool HasArcConnection(int index, Arc otherArc)
        {
            // index must be a valid position in Sections.
            return Sections[index].Arc.GetConnectionAttributes(otherArc) != null;
        }

        /// <summary>
        /// IsBackwards is not set here, so appended sections keep the ArcRouteSection default.
        /// Insert(arc, demand, index), by contrast, uses the arc's preferred direction.
        /// </summary>
        public void Add(IEnumerable<Arc> arcs, bool demand)
        {
            foreach (Arc arc in arcs)
            {
                Sections.Add(new ArcRouteSection { Arc = arc, Demand = demand });
            }
        }

        public void Add(Arc arc, bool demand)
        {
            Add(new List<Arc> { arc }, demand);
        }

        /// <summary>
        /// Null for an empty route. Otherwise returns the last arc's End, whatever that section's
        /// IsBackwards flag says.
        /// </summary>
        public Intersection LastIntersection()
        {
            if (Sections.Count > 0)
                return Sections.Last().Arc.End;

            return null;
        }


        /// <summary>
        /// Walks the nodes of demand sections' arcs, intersections included, and maps each node to
        /// collection points through the scenario links. Each point is kept once, in route order,
        /// and only if the cluster contains it.
        /// </summary>
        public IEnumerable<CollectionPoint> GetCollectionPoints(Scenario scenario, Cluster cluster)
        {
            List<CollectionPoint> cps = new List<CollectionPoint>();
            foreach (ArcRouteSection section in sections.Where(x => x.Demand))
            {
                foreach (Node node in section.Arc.GetAllNodes(true))
                {
                    IEnumerable<ScenarioLink> nodeLinks = scenario.GetLinks(node);
                    foreach (ScenarioLink link in nodeLinks)
                    {
                        if (!cps.Contains(link.CollectionPoint) && cluster.Contains(link.CollectionPoint))
                            cps.Add(link.CollectionPoint);
                    }
                }
            }

            return cps;
        }

        /// <summary>
        /// Ignores the route's own sections and demand. A collection point reached from several
        /// nodes appears once per node.
        /// </summary>
        public IEnumerable<CollectionPoint> GetCollectionPoints(Arc arc, Scenario scenario)
        {
            List<CollectionPoint> cps = new List<CollectionPoint>();

            foreach (Node node in arc.GetAllNodes(true))
            {
                foreach (CollectionPoint cp in scenario.GetCollectionPoints(node))
                {
                    cps.Add(cp);
                }
            }

            return cps;
        }
    }
}
