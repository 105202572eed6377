/*
 * Manages the intersections held by a resource manager: adding them with a nearest-neighbour check
 * over a KD tree, moving them, removing them with a cascade onto road networks and scenarios, and
 * finding unused ones. Intersections is a cache that is loaded lazily. The add and remove paths
 * update that cache and the KD tree built from it together, so both have to stay in step.
 * Detecting unused intersections combines a database query with a static per-network snapshot.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Database;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Zennetia.SyraLor;
using Arc = zalnetec.awm.Transport.RoadNetworks.Arc;

namespace zalnetec.awm.Transport.Intersections
{
    public class IntersectionController
    {
        /// <summary>
        /// Static, so the first snapshot of each network outlives controller instances and is
        /// shared by all of them.
        /// </summary>
        private static readonly Dictionary<RoadNetwork, List<Intersection>> RoadnetworkIntersectionDict = new Dictionary<RoadNetwork, List<Intersection>>();
		
		public IntersectionController(ResourceManager resources)
		{
			this.Resources = resources;
		}

        List<Intersection> _intersections;
        
        /// <summary>
        /// Eine Liste von allen Kreuzungen
        /// </summary>
        public List<Intersection> Intersections 
        { 
            get 
            {
                // Loaded from the resource manager on first access and then kept. Only changes
                // made through this controller update it.
                if(_intersections == null)
                {
                    _intersections = GetAllIntersections().ToList();
                }
                return _intersections;
            }
        }

        /// <summary>
        /// Ressourcen-Manager
        /// </summary>
		public ResourceManager Resources 
        {get;set;}

        /// <summary>
        /// Returns an existing intersection within intersectionDistance of position instead of
        /// creating one, unless forceCreation skips the search. A new intersection is either saved
        /// at once or only added to the resource manager, and then goes into the KD tree and the
        /// cached list.
        /// </summary>
        public Intersection AddIntersection(LatLon position, double intersectionDistance, bool saveImmediately, out bool alreadyExists, bool forceCreation = false)
        {
            Intersection intersection = new Intersection { Position = position };

            Intersection neighbour = null;
            if (!forceCreation)
            {
                // The search runs over the cached Intersections list.
                neighbour = KDTreeController.Instance.GetNearestNeighbour<Intersection>(intersection.Position, intersectionDistance, Intersections);
            }
            if (neighbour == null || forceCreation)
            {
                alreadyExists = false;
                // Taken before the save: a list loaded after it would already hold the new
                // intersection, which then stood twice in the list and the tree.
                var tree = KDTreeController.Instance.GetTree(Intersections, true);

                if (saveImmediately)
                {
                    Resources.Save(intersection);
                }
                else
                {
                    Resources.Add(intersection);
                }


                tree.Add(intersection);
                this.Intersections.Add(intersection);

                return intersection;
            }
            else
            {
                alreadyExists = true;
                return neighbour;
            }
        }

		public Intersection AddIntersection(LatLon position, double intersectionDistance, bool saveImmediately, bool forceCreation = false)
		{
			bool alreadyExists;
			
			// Same as above, but whether a neighbour was returned is discarded.
			return this.AddIntersection(position, intersectionDistance, saveImmediately, out alreadyExists, forceCreation);
		}
		
		public Intersection AddIntersection(LatLon position, bool saveImmediatly)
		{
			bool alreadyExists;
			
			// Always forces creation with distance 0, so no neighbour search takes place.
			return this.AddIntersection(position, 0, saveImmediatly, out alreadyExists, true);
		}

        /// <summary>
        /// Removes every arc that touches the intersection from each loaded graph using it, saves
        /// the affected scenarios and graphs, then deletes the intersection. It returns false only
        /// when the user answers No in one of the dialogs.
        /// </summary>
        public bool RemoveIntersection(Intersection toRemove, bool askIfUsed)
        {
            // Resources.Database must be a PrisatraDatabaseFacade; otherwise the cast yields null
            // and this call throws.
            IList<string> graphsUsingIntersection = (Resources.Database as PrisatraDatabaseFacade).GetGraphNamesUsing(toRemove);

            #region ASK_IF_USED
            // Without askIfUsed no dialog is shown before deletion; the affected arcs are still
            // removed.
            if (askIfUsed)
            {
                StringBuilder sbGraphResult = new StringBuilder();
                sbGraphResult.AppendLine("Diese Kreuzung wird von folgenden Graphen verwendet");
                sbGraphResult.AppendLine();
                foreach (String graph in graphsUsingIntersection)
                {
                    sbGraphResult.AppendLine("- "+graph);
                }
                sbGraphResult.AppendLine();
                sbGraphResult.AppendLine("Wenn diese Kreuzung gelöscht wird, werden die Streckenabschnitte die diese Kreuzung verwenden ebenfalls gelöscht.");
                sbGraphResult.AppendLine("Wollen sie diese Kreuzung wirklich löschen?");

                // The first dialog appears only when at least one graph uses the intersection.
                if (graphsUsingIntersection.Count > 0)
                {
                    if(System.Windows.Forms.MessageBox.Show(sbGraphResult.ToString(), "Kreuzung wirklich löschen?", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                    {
                        return false;
                    }
                }                
            }
            #endregion 

            List<Scenario> scenariosToModify = new List<Scenario>();
            List<RoadNetwork> graphsToModify = new List<RoadNetwork>();
            List<Arc> arcsToRemove = new List<Arc>();

            StringBuilder sb = new StringBuilder();
			sb.AppendLine("Folgende Komponenten werden verändert (Streckenabschnitte werden gelöscht) und gespeichert wenn die Kreuzung gelöscht wird:");
            sb.AppendLine();

            //Graphen anpassen
            foreach (String graph in graphsUsingIntersection)
            {
                RoadNetwork network = Resources.GetFromLayer<RoadNetwork>(graph);

                // Graph names that resolve to no loaded network are skipped and take no part in
                // the cascade.
                if (network != null)
                {
                    graphsToModify.Add(network);

                    //Graph modifizieren:
                    network.WithIntersection(toRemove);
                    // Arcs from every network are gathered into one list, and each affected
                    // network's Remove later receives that whole list.
                    arcsToRemove.AddRange(network.WithIntersection(toRemove).ToList());

                    sb.Append("Graph: ");
                    sb.AppendLine(network.Name);

                    //jetzt noch die szenarien finden die den graphen verwenden:
                    foreach (Scenario scenario in Resources.GetILayer<Scenario>().All(true))
                    {
                        // Scenarios are matched to the network with ==.
                        if (scenario.Network == network)
                        {
                            scenariosToModify.Add(scenario);

                            sb.Append("Szenario: ");
                            sb.AppendLine(scenario.Name);
                        }
                    }
                }
            }

			sb.AppendLine();
			sb.AppendLine("Soll die Kreuzung gelöscht werden?");
			
			// The second dialog also needs askIfUsed, so without it the whole cascade runs without
			// asking.
			if (askIfUsed && (graphsToModify.Count > 0 || scenariosToModify.Count > 0))
			{
				if(System.Windows.Forms.MessageBox.Show(sb.ToString(), "Komponenten speichern", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
				{
					return false;
				}
			}

            // All arcs are removed before anything is saved, and scenarios are saved before
            // graphs.
            foreach (RoadNetwork network in graphsToModify)
            {
                network.Remove(arcsToRemove);
            }

            Resources.SaveMany(scenariosToModify);
            Resources.SaveMany(graphsToModify);

			// The intersection is deleted from the database and then removed from the resource
			// manager, the KD tree and the cached Intersections list.
			Resources.Database.Delete(toRemove);
			Resources.Remove(toRemove);
			KDTreeController.Instance.GetTree(Intersections, true).Remove(toRemove);
			this.Intersections.Remove(toRemove);

            return true;
        }

        public void MoveIntersection(Intersection toMove, LatLon newPosition)
        {
            // Uses the configured intersection distance as the minimum spacing.
            MoveIntersection(toMove, newPosition, PrisatraLibraryConfiguration.Instance.Intersections.IntersectionDistance);
        }

        /// <summary>
        /// Moves the intersection only if no other intersection lies within intersectionDistance of
        /// the new position. Otherwise nothing changes, and the caller gets no signal either way.
        /// </summary>
        public void MoveIntersection(Intersection toMove, LatLon newPosition, int intersectionDistance)
        {
            // Loads the intersections from the resource manager rather than the cache and takes
            // out the moved one, so it cannot count as its own neighbour.
            List<Intersection> intersections = Resources.GetAll<Intersection>(null).ToList();
            intersections.Remove(toMove);

            Intersection neighbour = KDTreeController.Instance.GetNearestNeighbour<Intersection>(newPosition, intersectionDistance, intersections);
            if (neighbour == null)
            {
                toMove.Position = newPosition;
                Resources.Save(toMove);
            }
        }

        public IEnumerable<Intersection> GetAllIntersections()
        {
            // Queries the resource manager on every call, unlike the cached Intersections
            // property.
            return Resources.GetAll<Intersection>(null);
        }

        public Intersection GetIntersection(LatLon c, int searchRadius)
        {
            // The nearest-neighbour search runs over a freshly loaded list, not over the cached
            // one.
            return KDTreeController.Instance.GetNearestNeighbour<Intersection>(c, searchRadius, GetAllIntersections());
        }

        //Clean Up
        public int RemoveUnusedIntersections()
        {
            // Deletes every intersection GetUnusedIntersections reports and returns how many there
            // were.
            List<Intersection> unused = GetUnusedIntersections().ToList();
            Resources.Delete(unused);
            // The deleted intersections also leave the KD tree and the cached list, as in
            // RemoveIntersection.
            var tree = KDTreeController.Instance.GetTree(Intersections, true);
            foreach (var intersection in unused)
            {
                tree.Remove(intersection);
                this.Intersections.Remove(intersection);
            }
            return unused.Count;
        }

        public IEnumerable<Intersection> GetUnusedIntersections()
        {
            // Starts from the database's set of unused intersections. It then corrects that set
            // per network by the difference between the network's current intersections and the
            // snapshot taken the first time that network was seen here.
            HashSet<Intersection> allUnusedIntersections = new HashSet<Intersection>((Resources.Database as PrisatraDatabaseFacade).GetUnusedIntersections()); // besser kleiner als größer
            HashSet<Intersection> usedIntersections = new HashSet<Intersection>();

            IEnumerable<RoadNetwork> networks = Resources.GetAll<RoadNetwork>(null);
            foreach (RoadNetwork network in networks)
            {
                // GetIntersections(false) feeds the snapshot comparison and GetIntersections(true)
                // feeds the used set.
                List<Intersection> networkIntersections = network.GetIntersections(false).ToList();
                usedIntersections.UnionWith(network.GetIntersections(true));
                List<Intersection> previousNetworkIntersections = networkIntersections; 
                if (RoadnetworkIntersectionDict.ContainsKey(network))
                {
                    previousNetworkIntersections = RoadnetworkIntersectionDict[network];
                }
                else {
                    // On the first visit the current list becomes the snapshot, and no correction
                    // is applied because there is nothing to compare against. Later visits never
                    // replace the snapshot.
                    RoadnetworkIntersectionDict[network] = previousNetworkIntersections;
                    continue;
                }

                // Example: snapshot {A,B}, current {B,C}. C is taken out of the unused set and A
                // is added, unless A is still used and dropped by the final ExceptWith.
                IEnumerable<Intersection> intersectionsToRemoveFromUnused = networkIntersections.Except(previousNetworkIntersections);
                IEnumerable<Intersection> intersectionsToAddToUnused = previousNetworkIntersections.Except(networkIntersections);

                intersectionsToRemoveFromUnused.ForEach(i => allUnusedIntersections.Remove(i));
                intersectionsToAddToUnused.ForEach(i => allUnusedIntersections.Add(i));
            }

            // An intersection that an arc of any loaded network still uses is never unused,
            // whatever the database or an older snapshot says.
            allUnusedIntersections.ExceptWith(usedIntersections);

            return allUnusedIntersections;
        }
    }
}
