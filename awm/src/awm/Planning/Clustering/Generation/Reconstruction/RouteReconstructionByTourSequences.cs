/*
 * Rebuilds a cluster's arc route from the order in which a tour visits its collection points.
 * Execute takes the given sequences, or gathers the tour's own sequences sorted by sequence
 * number. It drives from the intersection nearest the cluster's begin location to the first point,
 * then links each point in turn through Integrate, and closes with a shortest path to the dump
 * location's intersection. Integrate picks each point's access arc and marks it as served. Insert
 * appends connecting arcs, and both share the demandedArcs set so that a street is marked served
 * once.
 */
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Simulations;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Planning.Clustering.Generation.Reconstruction
{
    /// <summary>
    /// Diese Klasse ist für die Rekonstruktion einer Route anhand der TourSequences eines Clusters zuständig.
    /// </summary>
    public class RouteReconstructionByTourSequences : Verbose
    {
        /// <summary>
        /// When null, Execute fills it from the tour's points and keeps the derived list for later
        /// calls.
        /// </summary>
        private IEnumerable<TourSequence> tourSequences;
        private ResourceManager resources;
        private Cluster cluster;
        private Tour tour;
        private Dijkstra dijkstra;
        /// <summary>
        /// Arcs already marked as served in the current route. Execute resets it so each run starts
        /// empty.
        /// </summary>
        private HashSet<Arc> demandedArcs = new HashSet<Arc>();
        
        /// <summary>
        /// Initialisiert eine neue Instanz dieser Klasse
        /// </summary>
        /// <param name="resources">Ressourcemanager</param>
        /// <param name="cluster">Cluster</param>
        /// <param name="tour">Tour</param>
        /// <param name="sequences">Sequenzen</param>
        public RouteReconstructionByTourSequences(ResourceManager resources,Cluster cluster, Tour tour , IEnumerable<TourSequence> sequences = null) : base(false)
        {
            this.cluster = cluster;
            this.tour = tour;
            this.resources = resources;
            dijkstra = Dijkstra.NewInstance(cluster.Set.Scenario.Network, false);
            tourSequences = sequences;
        }

        /// <summary>
        /// Ruft ab oder legt fest ob überprüft werden soll ob die Sammelstelle im Cluster liegt.
        /// </summary>
        public bool CheckIfCollectionPointIsInCluster { get; set; }
        /// <summary>
        /// Ruft ab oder legt fest ob nur Wegpunkte zur Rekonstruktion verwendet werden sollen.
        /// </summary>
        public bool UseWaypointsOnly { get; set; }

        /// <summary>
        /// Rekonstruiert die Route
        /// </summary>
        /// <returns></returns>
        public ArcRoute Execute()
        {
            ArcRoute route = new ArcRoute();
            demandedArcs = new HashSet<Arc>();
            List<CollectionPoint> points = resources.GetAll<CollectionPoint>(null).Where(x => x.TourList.Contains(tour)).ToList();
            if (tourSequences == null)
            {
                // Only sequences of this tour are kept, ordered by Sequence, so the visit order is
                // the tour's stored order. A point with several entries for the tour appears once
                // per entry.
                tourSequences = (from point in points from ts in point.TourSequences
                                 where ts.Tour==tour 
                                 orderby ts.Sequence
                                 select ts).ToList();
            }
            if (points.Count == 0)
            {
                points = tourSequences.Select(x => x.Point).ToList();
            }
            LocationIntersectionProvider intersectionProvider = new LocationIntersectionProvider(cluster.Set.Scenario.Network.GetIntersections(false));
            // With the cluster check off, the first sequence is taken. With it on, the first
            // sequence whose point lies in the cluster is taken.
            TourSequence firstSequence = tourSequences.FirstOrDefault(x => !CheckIfCollectionPointIsInCluster || cluster.Contains(x.Point));
            if (firstSequence != null)
            {
                // The route starts from the intersection nearest the cluster's begin location. It
                // runs to the first sequence point that passes the cluster check before the loop
                // adds that point again, and Integrate then returns early because the last arc matches.
                Intersection start = intersectionProvider.Get(cluster.Begin);               
                Integrate(route, firstSequence.Point, start);
            }
            foreach (var tourSequence in tourSequences)
            {
                // With the check on, points outside the cluster are skipped and contribute no
                // arcs.
                if ((CheckIfCollectionPointIsInCluster&&cluster.Contains(tourSequence.Point)) || !CheckIfCollectionPointIsInCluster)    //Punkt muss im Cluster liegen, falls gewünscht
                    Integrate(route,tourSequence.Point);
            }
            // The route ends at the dump location's intersection, not at the cluster's end
            // location. The connecting arcs carry no demand.
            Intersection ende = intersectionProvider.Get(cluster.DumpLocation);
            IList<Arc> arcs = dijkstra.Get(route.LastIntersection(), ende);            
            Insert(route, arcs, false);
            
            return route;
        }

        /// <summary>
        /// A point with no linked arc is skipped. Of its first two linked arcs, the one reached by
        /// the shorter path from the route's last intersection (or from the given start) wins. For
        /// example, 350 m to the first and 280 m to the second picks the second, and ties keep the
        /// first.
        /// </summary>
        private void Integrate(ArcRoute route, CollectionPoint cp, Intersection optionalStartLocation = null)
        {            
            var linkedArcs = cluster.Set.Scenario.GetLinkedArcs(cp);
            Arc arc = linkedArcs.FirstOrDefault();
            Arc arc2 = linkedArcs.Count > 1 ? linkedArcs[1] : null;
            Intersection lastInsert = route.LastIntersection();
            if (optionalStartLocation != null)
            {
                lastInsert = optionalStartLocation;
            }            
            // A start location applies only to the first point, so it is rejected once the route
            // has sections.
            if (optionalStartLocation != null && route.Sections.Count > 0)
            {
                throw new Exception("Die Anfrage INTEGRATE enthält einen optional Startpunkt, die Route ist aber nicht leer!");
            }
            if (arc != null)
            {              
                // With an empty route and no start, the route begins directly on the point's first
                // arc, with no approach path.
                if (route.Sections.Count == 0 && optionalStartLocation==null) //Beginn der Route bei einem Anlegepunkt der Sammelstelle
                {
                    route.Add(arc, true);                    
                    return;
                }
                if (route.Sections.Count>0)
                {
                    // A point whose arc already ends the route adds nothing, so consecutive points
                    // on one street do not repeat it.
                    if (route.Sections.Last().Arc == arc || route.Sections.Last().Arc == arc2)
                        return;
                }                
                
                IList<Arc> insertArcs = dijkstra.Get(lastInsert, arc.Begin);
                insertArcs.Add(arc);
                double dist1 = insertArcs.Length();
                if (arc2 != null)
                {
                    IList<Arc> insertArcs2 = dijkstra.Get(lastInsert, arc2.Begin);
                    insertArcs2.Add(arc2);

                    if (insertArcs2.Length() < dist1)
                    {
                        insertArcs = insertArcs2;
                        arc = arc2;
                    }
                }
                Insert(route, insertArcs, false);
                
                // Demand is set only the first time an arc is served. A two-sided arc whose
                // reverse was already served is recorded but not marked again, so that street
                // counts once.
                if (!demandedArcs.Contains(arc))
                {
                    if (arc.Type != ArcType.BothSides || arc.Reverse == null || !demandedArcs.Contains(arc.Reverse))
                    {
                        route.Sections.Last().Demand = true;
                    }
                    demandedArcs.Add(arc);
                }              
            }
        }

        /// <summary>
        /// Appends the arcs in order and copies each arc's preferred direction to its section. When
        /// demand is requested, it switches off for the rest of the list at the first arc already
        /// served. Arcs added while demand is on join demandedArcs.
        /// </summary>
        private void Insert(ArcRoute route, IEnumerable<Arc> arcs,bool demand)
        {
            foreach (var item in arcs)
            {               
                if (demand && demandedArcs.Contains(item))
                {
                    demand = false;
                }
                route.Add(item,demand);
                route.Sections.Last().IsBackwards = item.IsBackwardsPreferred;
                if (demand)
                {
                    demandedArcs.Add(item);    
                }
            }
        }
    }
}
