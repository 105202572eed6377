/*
 * Provides a two-click map tool that first creates a private collection point at the clicked
 * position and then links it to the road network and adds it to the given clusters. The first
 * click reverse-geocodes the position, fills address and name, and raises OnCreated. The point is
 * kept as pending only if its Id is then other than -1. The second click creates artificial links
 * from the pending point to the clicked position using the scenario's search radii. It then adds
 * the point to each cluster that accepts it, redraws the affected cluster sets and raises OnAdded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;

namespace zalnetec.awm.ArcGis.MapTools.Planning.Clustering
{
    public class CreateCollectionPointToolArcGis : PointObjectToolArcGis<CollectionPoint>
    {
        /// <summary>
        /// When true, Activate turns the road network on while the tool is active, and Deactivate
        /// restores the visibility it had before.
        /// </summary>
        public bool ShowRoadNetwork { get; set; }
        private readonly ICollection<Cluster> selectedClusters;
        private Scenario selectedScenario;
        private RoadNetwork selectedRoadNetwork;

        /// <summary>
        /// Point made by the first click that is still waiting for its pickup link; null means the
        /// next click creates a new point.
        /// </summary>
        private CollectionPoint createdPoint;
        private bool wasRoadNetworkShown;

        public CreateCollectionPointToolArcGis(EsriRenderingService renderingService, int clickRadius, ICollection<Cluster> clusters)
            : base("Sammelstelle erstellen und zu Abfuhrgebiet hinzufügen", renderingService, clickRadius)
        {
            HelpPage = "Neue_Sammelstelle_erstellen";
            HasSelectUac = false;
            HasCreateUac = Impl.Instance.IsUacAllowed("Collectionpoints.Create");
            HasMoveUac = false;
            HasDeleteUac = false;
            HasDrawUac = false;

            selectedClusters = clusters;
        }

        public override void Activate()
        {
            base.Activate();
            // Scenario and network come from the first cluster's set only, so the given clusters
            // are expected to share it; First throws on an empty cluster collection.
            selectedScenario = selectedClusters.First().Set.Scenario;
            selectedRoadNetwork = selectedClusters.First().Set.Scenario.Network;
            wasRoadNetworkShown = selectedRoadNetwork.IsActive;
            if (ShowRoadNetwork)
                selectedRoadNetwork.IsActive = true;
        }

        public override void Deactivate()
        {
            if (Owner != null)
                RenderingService.ClearHighlightedPoints(Owner);
            base.Deactivate();
            selectedRoadNetwork.IsActive = wasRoadNetworkShown;

            // A point that was created but never linked is marked inactive and redrawn. The
            // pending state is cleared so that a later activation starts with a fresh point.
            if (createdPoint != null)
            {
                createdPoint.IsActive = false;
                RenderingService.UpdateLayerItem(createdPoint, true);
                createdPoint = null;
            }
        }

        protected override void CreateImplementation(MapPoint p)
        {
            if (createdPoint == null)
            {
                var collectionPoint = CollectionPointHelper.Create();
                collectionPoint.Position = new PointObject(p).Position;
                // FirstOrDefault leaves Type null when no type of the private category exists.
                collectionPoint.Type = Impl.Instance.Resources.GetAll<CollectionPointType>(t => t.Category == CollectionPointTypeCategory.Privat).FirstOrDefault();

                var address = new ZalnetecGeoCodingService(100).ReverseGeoCode(collectionPoint.Position);
                if (address.IsValid())
                {
                    var helper = new AddressHelper();
                    helper.AutoCorrectWritingStyleForCulture(address, PrisatraLibraryConfiguration.Instance.DefaultCountryCode);

                    collectionPoint.Address = address;
                    collectionPoint.Name = address.ToString();
                    collectionPoint.IsActive = true;

                    OnCreated(collectionPoint);
                    // With an Id of -1 after OnCreated the point is not kept, so the next click
                    // creates again instead of linking.
                    if (collectionPoint.Id != -1)
                        createdPoint = collectionPoint;
                }
                else
                    OnError("Die Position konnte nicht geokodiert werden!");
            }
            else
            {
                var scenarioController = new ScenarioController(Impl.Instance.Resources, selectedScenario);
                var artificialNode = scenarioController.CreateArtificialLinks(createdPoint, new PointObject(p).Position, selectedRoadNetwork, selectedScenario.CreationParameters.SearchRadiusForExistingNodes, selectedScenario.CreationParameters.SearchRadiusForArtificialNodes, selectedScenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes);

                foreach (var cluster in selectedClusters)
                {
                    // Clusters that reject the point are skipped without a message. For accepted
                    // clusters that have a route, demand is set on the matching route section when
                    // one exists.
                    if (ClusterHelper.CanAdd(createdPoint, cluster, true, true))
                    {
                        cluster.Add(createdPoint);
                        if (cluster.Route != null)
                            new ArcRouteDemandHelper().SetDemandIfSectionIsAvaible(cluster.Route, selectedScenario, createdPoint);

                    }
                }
                // createdPoint is cleared before OnAdded, so this local keeps the reference for
                // the event.
                var addedPoint = createdPoint;
                createdPoint.IsActive = false;
                createdPoint = null;
                // Several clusters can share one set, so each distinct set is redrawn only once.
                selectedClusters.Select(c => c.Set).Distinct().ForEach(clusterSet => RenderingService.UpdateLayerItem(clusterSet, true));
                OnAdded(addedPoint);
            }
        }

        #region Interface methods 

        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint))
                return startupHint;

            var hint = string.Empty;
            if (IsCreateEnabled)
                hint = "Mit Shift + Klick eine neue Sammelstelle erstellen, danach erneut Shift + Klick um den Abholpunkt im Streckennetz auszuwählen";
            return hint;
        }

        #endregion
    }
}
