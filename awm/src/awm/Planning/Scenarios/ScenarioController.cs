using Zalnetec.Library.Controllers;
using Zalnetec.Library.Logging;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Waste;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Data.Collections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Data;
using System.Threading;
using System.Threading.Tasks;
using Zennetia.SyraLor;
using System.ComponentModel;
using zalnetec.awm.RuleEngine.Prioritization.Enum;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Waste.CollectionPoints.Filter;
using zalnetec.awm.Geographic.Regions;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Klasse, die verschiedene Funktionen im Zusammenhang mit Szenarios bereitstellt.
    /// </summary>
    public class ScenarioController : Verbose
    {
        /// <summary>
        /// Reassign only through the Scenario property, so the parameter change handler moves with
        /// it.
        /// </summary>
        private Scenario scenario;

        /// <summary>
        /// Resoursenmanager, der zum Zugriff auf die verschiedenen Objektlisten genutzt wird.
        /// </summary>
        public ResourceManager Resources { get; set; }

        /// <summary>
        /// Initialisiert einen neuen ScenarioController.
        /// </summary>
        /// <param name="resources">Resoursenmanager, der zum Zugriff auf die verschiedenen Objektlisten genutzt wird.</param>
        /// <param name="scenario">Das zu bearbeitende Szenario.</param>
        public ScenarioController(ResourceManager resources, Scenario scenario) : base(false)
        {
            Resources = resources;
            Scenario = scenario;
        }

        /// <summary>
        /// Getter und Setter für Scenario.
        /// </summary>
        public Scenario Scenario
        {
            get { return scenario; }
            set
            {
                // Unsubscribe from the old parameters first. Otherwise edits to a replaced
                // scenario's settings would still refilter this controller.
                if (scenario != null)
                {
                    scenario.CreationParameters.PropertyChanged -= scenarioParametersChanged;
                }
                scenario = value;
                if (scenario != null)
                {
                    scenario.CreationParameters.PropertyChanged += scenarioParametersChanged;
                }
            }
        }


        /// <summary>
        /// Delegate, welches aufgerufen wird, wenn das Event FilteredCollectionPointsChanged ausgelöst wird.
        /// </summary>
        public event System.Action FilteredCollectionPointsChanged;

        /// <summary>
        /// Löst das Event FilteredCollectionPointsChanged aus.
        /// </summary>
        protected void RaiseFilteredCollectionPointsChanged()
        {
            System.Action eventHelper = FilteredCollectionPointsChanged; 
            
            if (eventHelper != null)
            {
                eventHelper();
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn sich die Scenarioeinstellungen ändern.
        /// </summary>
        /// <param name="sender">Auslöser des Events.</param>
        /// <param name="e">Argumente.</param>
        private void scenarioParametersChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this radius is skipped. Every other property change, including the other two
            // search radii, rebuilds the filtered list and raises FilteredCollectionPointsChanged.
            if (e.PropertyName == "SearchRadiusForArtificialNodes")
            {
                // Führt zu keinen Veränderungen der gefilterten Sammelstellen
                return;
            }
            else
            {
                UpdateFilteredCollectionPoints();
            }
        }

        /// <summary>
        /// Getter und Setter für FilteredCollectionPoints.
        /// </summary>
        public List<CollectionPoint> FilteredCollectionPoints { get; set; }

        /// <summary>
        /// Aktualisiert die gefilterten Sammelstellen anhand der Scenarioeinstellungen.
        /// </summary>
        public void UpdateFilteredCollectionPoints()
        {
            // Holen der Scenario Parameter zum Bestimmen der zu beachtenden Sammelstellen
            BindingList<Fraction> fractions = Scenario.CreationParameters.Fractions;
            BindingList<CollectionPointType> cpTypes = Scenario.CreationParameters.CollectionPointTypes;
            string groups = Scenario.CreationParameters.Groups;
            string binGroups = Scenario.CreationParameters.BinGroups;
            // Turns the CollectionsPerYear string into a list of rhythms. If the list is empty, no
            // rhythm filter is added.
            List<int> rhythms = RhythmHelper.GetRhythms(Scenario.CreationParameters.CollectionsPerYear);
            BindingList<GeographicRegion> regions = Scenario.CreationParameters.Regions;
            bool noVats = Scenario.CreationParameters.NoVats;
            bool hasVats = Scenario.CreationParameters.HasVats;

            //Herausfiltern der Sammelstellen ohne Position
            FilteredCollectionPoints = new List<CollectionPoint>(Resources.GetAll<CollectionPoint>().Where(x => x.Position.IsReallyValid()));

            CollectionPointFilterController collectionPointFilterController = new CollectionPointFilterController();

            List<CollectionPointFilter> collectionPointFilter = new List<CollectionPointFilter>();

            // Erstellen der Filter
            if (fractions.Any())
            {
                collectionPointFilter.Add(CollectionPointFilter.GetFractionFilter(fractions, false));
            }

            if (cpTypes.Any())
            {
                collectionPointFilter.Add(CollectionPointFilter.GetTypeFilter(cpTypes, false));
            }

            // One combined rhythm filter is added per selected fraction. With rhythms set but no
            // fractions selected, the rhythms have no effect.
            if (rhythms.Any())
            {
                foreach(Fraction f in fractions)
                {
                    collectionPointFilter.Add(CollectionPointFilter.GetBinFractionAndCollectionsPerYearFilter(rhythms, f));
                }
            }

            // Null or empty group strings mean no group restriction.
            if (!string.IsNullOrEmpty(groups))
            {
                collectionPointFilter.Add(CollectionPointFilter.GetGroupFilter(groups));
            }

            if (!string.IsNullOrEmpty(binGroups))
            {
                collectionPointFilter.Add(CollectionPointFilter.GetBinGroupFilter(binGroups));
            }

            if (regions.Any())
            {
                collectionPointFilter.Add(CollectionPointFilter.GetRegionFilter(regions, false));
            }


            // The container-count filter is added on every run, whatever the NoVats and HasVats
            // values are.
            collectionPointFilter.Add(CollectionPointFilter.GetVatCountFilter(noVats, hasVats));

            if (collectionPointFilter.Count > 0)
            {
                // Filtern der Sammelstellen
                FilteredCollectionPoints = collectionPointFilterController.GetFilteredCollectionpointsParallel(FilteredCollectionPoints, collectionPointFilter).ToList();
            }

            // Raised after FilteredCollectionPoints has been replaced, so handlers see the new
            // list.
            RaiseFilteredCollectionPointsChanged();
        }

        /// <summary>
        /// Prüft, ob zwischen einer Sammelstelle und einem Arc eine Verbindung besteht.
        /// </summary>
        /// <param name="cp">Die Sammelstelle.</param>
        /// <param name="arc">Der Arc.</param>
        /// <returns>True, falls zwischen der Sammelstelle und dem Arc eine Verbindung besteht.</returns>
        public bool IsLinked(CollectionPoint cp, Arc arc)
        {
            // Compares arcs by reference across all links of the point. This covers both the
            // forward and the reverse side.
            return Scenario.GetLinks(cp).Any(sl => sl.Arc == arc);
        }

        /// <summary>
        /// Erstellt künstliche Links für eine Sammelstelle.
        /// </summary>
        /// <param name="cp">Die Sammelstelle.</param>
        /// <param name="desiredLinkPosition">Die gewünschte Position des Links.</param>
        /// <param name="searchNetwork">Das von der Suche einzuschließende Straßennetzwerk.</param>
        /// <param name="searchRadiusForExistingNode">Der Suchradius für Node-Links.</param>
        /// <param name="searchRadiusForArtificialNode">Der Suchradius für Arc-Links.</param>
        /// <param name="searchRadiusForArtificialNeighbourNode">Der Suchradius für den künstlichen Node in der Nähe des random Point.</param>
        /// <returns>Liefert den gefundenen Node zurück, ansonsten null.</returns>
        public Node CreateArtificialLinks(CollectionPoint cp, LatLon desiredLinkPosition, RoadNetwork searchNetwork, double searchRadiusForExistingNode, double searchRadiusForArtificialNode, double searchRadiusForArtificialNeighbourNode)
        {
            // Links one point to the nearest segment within searchRadiusForArtificialNode. It
            // reuses an end node of the segment or inserts a new node, then links the reverse side
            // of a two-sided arc too. Returns only the primary node, or null when no segment is in
            // range.
            Node node = null;
            Node foundNode = node;

            // Künstlichen Node an benachbarter Straße anlegen (Arc-Link)
            if (foundNode == null)
            {
                Arc nearestArc;
                ValuePair<Node, Node> foundSegment = RoadNetworkHelper.GetNearestSegment(desiredLinkPosition, searchNetwork, searchRadiusForArtificialNode, out nearestArc);
                if (foundSegment.First != null && foundSegment.Second != null)
                {
                    Node closestPointInSegment = RoadNetworkHelper.ClosestPointTo(desiredLinkPosition, foundSegment);

                    double distanceToFirst = closestPointInSegment.Position.QuickDistanceTo(foundSegment.First.Position);
                    double distanceToSecond = closestPointInSegment.Position.QuickDistanceTo(foundSegment.Second.Position);

                    // Wird ein naher Datenpunkt in dem Segment gefunden?
                    if (distanceToFirst <= searchRadiusForArtificialNeighbourNode && foundSegment.First.Type != PointBaseType.KREUZUNG)
                    {
                        node = foundSegment.First;
                    }
                    // Second wins ties and closer cases. Example: with a neighbour radius of 5,
                    // First at 3 and Second at 2, Second is used. With First at 2 and Second at 3,
                    // First is kept.
                    if (distanceToSecond <= searchRadiusForArtificialNeighbourNode && distanceToSecond <= distanceToFirst && foundSegment.Second.Type != PointBaseType.KREUZUNG)
                    {
                        node = foundSegment.Second;
                    }

                    // Kein naher Stützpunkt gefunden, Stützpunkt an Stelle einfügen
                    if (node == null)
                    {
                        // The projected point is inserted after First on nearestArc. From here on
                        // it is a real node of the network and is reused by later points.
                        RoadNetworkHelper.AddNodeAfter(foundSegment.First, closestPointInSegment, nearestArc);
                        foundNode = closestPointInSegment;
                    }
                    // Ansonsten den nahen Stützpunkt verwenden
                    else
                    {
                        foundNode = node;
                    }
                }
            }

            // Link erstellen
            if (foundNode != null)
            {
                // Any earlier links of this point are dropped, so the point ends up with this
                // primary link plus at most one reverse link.
                Scenario.RemoveLinks(cp);
                Scenario.AddLink(cp, foundNode.Arc, foundNode);

                // Falls dieser Node zwei Seiten hat, auch auf der anderen Seite nach einem geeigneten Node suchen
                if (foundNode.Arc.Type == ArcType.BothSides && foundNode.Arc.Reverse != null)
                {                    
                    // The reverse side first tries an existing node within
                    // searchRadiusForExistingNode of the desired position. Only if none is found
                    // does it fall back to a segment search around the primary node.
                    Node reverseNode = desiredLinkPosition.GetNearestPoint(foundNode.Arc.Reverse.Nodes, searchRadiusForExistingNode);
                    Node foundReverseNode = reverseNode;

                    // Erzeuge künstlichen Node im existierenden Segment der Nachbarstraße (Arc-Link)
                    if (foundReverseNode == null)
                    {
                        ValuePair<Node, Node> foundSegment = RoadNetworkHelper.GetNearestSegment(foundNode.Position, foundNode.Arc.Reverse, searchRadiusForArtificialNode);
                        if (foundSegment.First != null && foundSegment.Second != null)
                        {
                            // The projection still targets the desired position, not the primary
                            // node, so both sides sit opposite the collection point.
                            Node closestPointInSegment = RoadNetworkHelper.ClosestPointTo(desiredLinkPosition, foundSegment);

                            double distanceToFirst = closestPointInSegment.Position.QuickDistanceTo(foundSegment.First.Position);
                            double distanceToSecond = closestPointInSegment.Position.QuickDistanceTo(foundSegment.Second.Position);

                            // Wird ein naher Datenpunkt in dem Segment gefunden?
                            if (distanceToFirst <= searchRadiusForArtificialNeighbourNode && foundSegment.First.Type != PointBaseType.KREUZUNG)
                            {
                                reverseNode = foundSegment.First;
                            }
                            if (distanceToSecond <= searchRadiusForArtificialNeighbourNode && distanceToSecond <= distanceToFirst && foundSegment.Second.Type != PointBaseType.KREUZUNG)
                            {
                                reverseNode = foundSegment.Second;
                            }

                            // Kein naher Stützpunkt gefunden, Stützpunkt an Stelle einfügen
                            if (reverseNode == null)
                            {
                                // Inserts into the reverse arc, not into nearestArc.
                                RoadNetworkHelper.AddNodeAfter(foundSegment.First, closestPointInSegment, foundNode.Arc.Reverse);
                                foundReverseNode = closestPointInSegment;
                            }
                            // Ansonsten den nahen Stützpunkt verwenden
                            else
                            {
                                foundReverseNode = reverseNode;
                            }
                        }
                    }

                    // Link im reversen Segment erstellen
                    if (foundReverseNode != null)
                    {
                        // The reverse link is added to the scenario but is not part of the return
                        // value.
                        Scenario.AddLink(cp, foundNode.Arc.Reverse, foundReverseNode);
                    }
                }
            }

            return foundNode;
        }

        /// <summary>
        /// Verknüpft eine Liste von Sammelstellen mit dem Netzwerk.
        /// </summary>
        /// <param name="collectionPoints">Die Sammelstellen.</param>
        /// <param name="searchMode">Der Suchmodus.</param>
        /// <param name="searchRadiusForExistingNodes">Der Suchradius für Node-Links.</param>
        /// <param name="searchRadiusForArtificialNodes">Der Suchradius für künstliche Links.</param>
        /// <param name="searchRadiusForArtificialNeighbours">Der Suchradius für benachbarte Nodes.</param>
        /// <returns>Liefert die verknüpften Nodes zurück.</returns>
        private Dictionary<CollectionPoint, List<Node>> MapCollectionPoints(IList<CollectionPoint> collectionPoints,
            NodeLinkSearchMode searchMode, double searchRadiusForExistingNodes,
            double searchRadiusForArtificialNodes, double searchRadiusForArtificialNeighbours)
        {
            // Shared by the parallel body so that the dictionary and Scenario.AddLink are never
            // written concurrently.
            object lockObject;
            OnMessageAnnounced("Berechne Abholpunkte");

            Dictionary<CollectionPoint, List<Node>> linkedNodes = new Dictionary<CollectionPoint, List<Node>>();
            int progress = 0;
            int target = collectionPoints.Count;
            // All keys are created up front. The parallel loop then only reads them, and every
            // input point appears in the result, even with an empty list.
            foreach(CollectionPoint cp in collectionPoints)
            {
                linkedNodes.Add(cp, new List<Node>());
            }


            // Link events stay off during bulk linking and are switched back on after the switch.
            // Existing links of all given points are removed first in every mode, including the
            // unsupported one.
            Scenario.DisableLinkEvents();
            Scenario.RemoveLinks(collectionPoints);

            // Search runs on a separate network holding all arcs. Disabled arcs are included only
            // when UseDisabledArcs is set.
            RoadNetwork searchNetwork = new RoadNetwork();
            searchNetwork.Add(Scenario.Network.GetAllArcs(Scenario.CreationParameters.UseDisabledArcs));
            switch (searchMode)
            {
                case NodeLinkSearchMode.CreateArtificial:
                    foreach (CollectionPoint cp in collectionPoints)
                    {
                        Node createdNodeLink = CreateArtificialLinks(cp, cp.Position, searchNetwork,
                            searchRadiusForExistingNodes, searchRadiusForArtificialNodes, searchRadiusForArtificialNeighbours);

                        // Falls für die Sammelstelle einen Node gefunden wurde, der verknüpft wird,
                        // wird der Sammelstelle der verknüpfte Node und ggf. der Reverse Node hinzugefügt
                        if (createdNodeLink != null)
                        {
                            linkedNodes[cp].Add(createdNodeLink);
                        }

                        // Progress is reported only in this sequential mode.
                        OnProgressChanged(++progress, target);
                    }
                    break;
                case NodeLinkSearchMode.NearestNeighbour:
                    // Methode ausführen um parallel zu den Sammelstellen nach den nächsten Nachbarn zu suchen.
                    lockObject = new object();
                    Parallel.ForEach(collectionPoints, cp =>
                    {
                        // Sammelstellen ohne gültige Position überspringen
                        if (!cp.Position.IsReallyValid()) { return; }                        

                        Node closestArcNode = zalnetec.awm.Data.KDTreeController.Instance.GetNearestNodeNeighbor(cp.Position, searchNetwork, searchRadiusForExistingNodes, true);
                        if (closestArcNode != null)
                        {
                            // If the arc has a preferred counterpart, the search repeats on that
                            // arc alone, without its reverse. This way the link lands on the
                            // preferred side.
                            Arc ArcInUse = closestArcNode.Arc.GetPreferred();
                            if (ArcInUse != null && closestArcNode.Arc != ArcInUse)
                            {
                                RoadNetwork InnerSearchNetwork = new RoadNetwork();
                                InnerSearchNetwork.AddWithoutReverse(ArcInUse);

                                // Avoid using reverse arcs
                                closestArcNode = zalnetec.awm.Data.KDTreeController.Instance.GetNearestNodeNeighbor(cp.Position, InnerSearchNetwork, searchRadiusForExistingNodes, false);
                                if (closestArcNode == null)
                                {
                                    Interlocked.Increment(ref progress);
                                    return;
                                }
                            }
                            lock (lockObject)
                            {
                                linkedNodes[cp].Add(closestArcNode);
                                Scenario.AddLink(cp, closestArcNode.Arc, closestArcNode);
                            }


                            // For two-sided arcs, the nearest node of the reverse arc is also
                            // linked. No radius limit applies here.
                            if (closestArcNode.Arc.Reverse != null && closestArcNode.Arc.Type == ArcType.BothSides)
                            {
                                Node closestOpposite = closestArcNode.Position.GetNearestPoint(closestArcNode.Arc.Reverse.Nodes, double.MaxValue);
                                if (closestOpposite != null)
                                {
                                    lock (lockObject)
                                    {
                                        linkedNodes[cp].Add(closestOpposite);
                                        Scenario.AddLink(cp, closestOpposite.Arc, closestOpposite);
                                    }
                                }
                            }
                        }
                        // The counter is shared between threads, hence the atomic increment.
                        Interlocked.Increment(ref progress); });
                    break;
                case NodeLinkSearchMode.ManualSelection:
                    // wird an dieser Stelle nicht unterstützt
                    Log4NetExtensions.GetLogger(this).Warn("The NodeLinkSearchMode ManualSelection isn't supported in the ScenarioController. Ignoring");
                    // Points passed in this mode end up with no links and empty node lists.
                    break;
            }
            Scenario.EnableLinkEvents();
            OnFinished("Berechnung abgeschlossen");
            return linkedNodes;
        }

        /// <summary>
        /// Verknüpft die noch nicht verknüpften Sammelstellen der Liste mit dem Netzwerk.
        /// </summary>
        /// <param name="collectionPoints">Die Sammelstellen.</param>
        /// <param name="mode">Der Suchmodus.</param>
        /// <param name="searchRadiusForExistingNodes">Der Suchradius für Node-Links.</param>
        /// <param name="searchRadiusForArtificialNodes">Der Suchradius für künstliche Links.</param>
        /// <param name="searchRadiusForArtificialNeighbours">Der Suchradius für benachbarte Nodes.</param>
        /// <returns>Liefert die verknüpften Nodes zurück.</returns>
        public Dictionary<CollectionPoint, List<Node>> MapRemainingCollectionPoints(List<CollectionPoint> collectionPoints,
            NodeLinkSearchMode mode, double searchRadiusForExistingNodes, double searchRadiusForArtificialNodes,
            double searchRadiusForArtificialNeighbours)
        {
            List<CollectionPoint> remaining = new List<CollectionPoint>();
            foreach (CollectionPoint cp in collectionPoints)
            {
                // Completely linked points and points without a valid position are skipped. An
                // all-skipped list still runs the mapping with no points.
                if (Scenario.IsCompletelyLinked(cp) || !cp.Position.IsReallyValid())
                {
                    continue;
                }

                remaining.Add(cp);
            }
            return MapCollectionPoints(remaining, mode, searchRadiusForExistingNodes, searchRadiusForArtificialNodes, searchRadiusForArtificialNeighbours);
        }

        /// <summary>
        /// Verknüpft eine Sammelstelle mit dem Netzwerk.
        /// </summary>
        /// <param name="cp">Die Sammelstelle.</param>
        /// <param name="searchMode">Der Suchmodus.</param>
        /// <param name="searchRadiusForExistingNodes">Der Suchradius für Node-Links.</param>
        /// <param name="searchRadiusForArtificialNodes">Der Suchradius für künstliche Links.</param>
        /// <param name="searchRadiusForArtificialNeighbours">Der Suchradius für benachbarte Nodes.</param>
        /// <returns>Liefert die gefundenen Nodes zurück.</returns>
        public List<Node> MapCollectionPoint(CollectionPoint cp, NodeLinkSearchMode searchMode,
            double searchRadiusForExistingNodes,
            double searchRadiusForArtificialNodes, double searchRadiusForArtificialNeighbours)
        {
            List<Node> foundNodes = new List<Node>();
            // Wraps the single point so it goes through the same bulk path, including removal of
            // its old links.
            List<CollectionPoint> collectionPoints = new List<CollectionPoint>() { cp };
            Dictionary<CollectionPoint, List<Node>> foundLinks = MapCollectionPoints(collectionPoints, searchMode,
                searchRadiusForExistingNodes,
                searchRadiusForArtificialNodes, searchRadiusForArtificialNeighbours);

            foreach (CollectionPoint key in foundLinks.Keys)
            {
                // The result holds only the point passed in. It also contains a reverse node in
                // NearestNeighbour mode, but only the primary node in CreateArtificial mode.
                if (key == cp)
                {
                    foundNodes.AddRange(foundLinks[key]);
                }
            }
            return foundNodes;
        }

        /// <summary>
        /// Entfernt alle Verbindungen der Sammelstellen im Szenario.
        /// </summary>
        /// <param name="cp">Die Sammelstelle.</param>
        public void RemoveCollectionPoint(CollectionPoint cp)
        {
            // Only the links are removed. The collection point itself stays in the resources.
            Scenario.RemoveLinks(cp);
            OnFinished("Sammelstelle wurde aus dem Szenario entfernt");
        }

        /// <summary>
        /// Entfernt alle Verbindungen der Sammelstellen im Szenario.
        /// </summary>
        /// <param name="cps">Die Sammelstellen.</param>
        public void RemoveCollectionPoints(IEnumerable<CollectionPoint> cps)
        {
            Scenario.RemoveLinks(cps);
        }
        
        /// <summary>
        /// Entfernt jegliche Verbindung der Szenariolinks mit dem Streckennetz.
        /// </summary>
        public void ClearArcs()
        {
            OnMessageAnnounced("Entferne alle Verbindungen zum Streckennetz");
            
            // Arcs are cleared on the links; the links themselves stay in the scenario.
            Scenario.RemoveArcsFromLinks();

            OnFinished("Für alle Szenariolinks wurde die Verbindung zum Streckennetz entfernt");
        }

        /// <summary>
        /// Speichert das Szenario.
        /// </summary>
        public void Save()
        {
            OnMessageAnnounced("Szenario wird gespeichert");
            // Progress is shown as full while the save runs and reset to zero afterwards.
            OnProgressChanged(100);

            Resources.Save(Scenario);

            OnFinished("Das Szenario wurde gespeichert");
            OnProgressChanged(0);
        }

        /// <summary>
        /// Entfernt alle Sammelstellen aus dem Szenario.
        /// </summary>
        public void UnmapCollectionPoints()
        {
            // Empties the scenario's links for all points and reports completion.
            Scenario.Clear();
            OnFinished("Alle Sammelstellen wurden vom Szenario entfernt");
        }

    }
}
