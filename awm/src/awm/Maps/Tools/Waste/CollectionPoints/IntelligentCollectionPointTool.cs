/*
 * Map tool that creates a collection point and then places it in the scenario's road network and
 * in the given clusters. The first Shift+click creates the point, and the Created handler keeps it
 * as the pending point and adds it to the resources. The second Shift+click links that point into
 * the network, adds it to each cluster that accepts it and sets route demand. It then clears the
 * pending point so that the next Shift+click starts over. The scenario and road network are taken
 * from the first cluster.
 */
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Waste.CollectionPoints
{
    public class IntelligentCollectionPointTool : CreateCollectionPointTool
    {
        private readonly Scenario selectedScenario;
        private readonly List<Cluster> selectedClusters;
        private readonly RoadNetwork selectedRoadNetwork;
        /// <summary>
        /// The pending point between the two Shift+clicks; null means the next Shift+click creates
        /// a new point.
        /// </summary>
        private CollectionPoint createdPoint;

        private readonly Rendering.SelectedPointRenderer renderer = new Rendering.SelectedPointRenderer();
        private readonly Rendering.ScenarioRenderer scenarioRenderer = new Rendering.ScenarioRenderer();

        public IntelligentCollectionPointTool(ResourceManager resources, List<Cluster> clusters) : base(resources)
        {
            Name = "Sammelstelle erstellen und zu Abfuhrgebiet und Route hinzufügen";
            IsMoveEnabled = false;
            StartupHint = "Shift + Klick zum Erstellen einer neuen Sammelstelle, danach erneut Shift + Klick um den Abholpunkt im Streckennetz auszuwählen";
            // Subscribing here lets the point created by the base class Create land in
            // HandleCreated, which starts the second step.
            Created += HandleCreated;
            // The scenario renderer draws neither links nor the road network nor unlinked points;
            // only the collection points passed to it in Render are shown.
            scenarioRenderer.RenderDefectLinks = false;
            scenarioRenderer.RenderLinks = false;
            scenarioRenderer.RenderRoadNetwork = false;
            scenarioRenderer.RenderUnlinkedCollectionPoints = false;
            // Validation covers only the first cluster's Set and Scenario; the other clusters are
            // not checked.
            if (clusters == null || clusters.Count == 0)
            {
                throw new UserErrorException("Für dieses Werkzeug muss ein Abfuhrgebiet ausgewählt werden!");
            }
            else
            {
                if (clusters.First().Set == null)
                {
                    throw new UserErrorException("Das ausgewählte Abfuhrgebiet ist keiner Planungsvariante zugeordnet");
                }
                if (clusters.First().Set.Scenario == null)
                {
                    throw new UserErrorException("Das ausgewählte Abfuhrgebiet ist keinem Projekt zugeordnet");
                }
            }
            selectedClusters = clusters;
            selectedScenario = clusters.First().Set.Scenario;
            // All clusters are assumed to share the first cluster's scenario and network.
            selectedRoadNetwork = clusters.First().Set.Scenario.Network;
        }

        private void HandleCreated(object sender, CollectionPoint cp)
        {
            createdPoint = cp;
            // Marked active while it waits for its pickup point; SetPickupPoint sets this back to
            // false.
            createdPoint.IsActive = true;
            // The point is added to the resources as soon as it is created, before any link or
            // cluster membership exists.
            resources.Add(createdPoint);
            OnUpdateMap();
            OnMessage("Sammelstelle wurde erstellt, wählen Sie jetzt mit Shift + Klick den Abholpunkt im Streckennetz!");
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            // Non-Shift clicks are ignored.
            if (IsKeyPressed(k, Keys.Shift))
            {
                if (createdPoint == null)
                {
                    Create(c);
                }
                else
                {
                    SetPickupPoint(c);
                }
            }
        }

        private void SetPickupPoint(LatLon c)
        {
            if (createdPoint == null)
            {
                throw new UserErrorException("Sie müssen zuerst eine Sammelstelle mit Shift + Klick erstellen!");
            }

            ScenarioController sc = new ScenarioController(resources, selectedScenario);
            // Uses the scenario's own creation parameters for all three search radii around the
            // click.
            sc.CreateArtificialLinks(createdPoint, c, selectedRoadNetwork, selectedScenario.CreationParameters.SearchRadiusForExistingNodes,
                selectedScenario.CreationParameters.SearchRadiusForArtificialNodes,
                selectedScenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes);
            foreach (var cluster in selectedClusters)
            {
                // A cluster that rejects the point is skipped without a message; the point may end
                // up in no cluster at all.
                if (ClusterHelper.CanAdd(createdPoint, cluster, true, true))
                {
                    cluster.Add(createdPoint);
                    // Demand is set only for clusters that have a route.
                    if (cluster.Route != null)
                    {
                        ArcRouteDemandHelper helper = new ArcRouteDemandHelper();
                        helper.SetDemandIfSectionIsAvaible(cluster.Route, selectedScenario, createdPoint);
                    }
                }
            }
            createdPoint.IsActive = false;
            // Clearing the pending point ends the two-step cycle, so the next Shift+click creates
            // a new point.
            createdPoint = null;
        }

        public override void Render(Graphics graphics, RenderContext rc)
        {
            if (createdPoint != null)
            {
                renderer.Render(createdPoint, graphics, rc);
            }
            if (selectedScenario != null)
            {
                scenarioRenderer.Render(selectedScenario, selectedScenario.CollectionPoints, graphics, rc);
            }
        }
    }
}
