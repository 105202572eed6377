/*
 * Provides a map tool for editing the pickup links of collection points in a scenario, meaning
 * which road-network arc and node each point is collected from. Selecting toggles a point in the
 * selection. Create builds artificial links for every selected point at the clicked position, Move
 * relinks them to the nearest existing network node, and Delete removes the links of one nearby
 * point. Create, Move and Delete first require the cluster set to have a scenario. After a change
 * they redraw the scenario and the cluster set, empty the selection and remove the highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using zalnetec.awm;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.ArcGis.MapTools.Planning.Scenarios
{
    public class EditScenarioLinkToolArcGis : PointObjectToolArcGis<CollectionPoint>
    {
        private readonly ClusterSet clusterSet;
        /// <summary>
        /// Search radii handed to ScenarioController.CreateArtificialLinks when Create builds
        /// artificial nodes and looks for their neighbours.
        /// </summary>
        public double SearchRadiusForArtificialNodes { get; set; }
        public double SearchRadiusForArtificialNeighbours { get; set; }

        public EditScenarioLinkToolArcGis(EsriRenderingService renderingService, int clickRadius, double searchRadiusForArtificialNodes, double searchRadiusForArtificialNeighbours, ClusterSet clusterSet = null)
            : base("Abholpunkte bearbeiten", renderingService, clickRadius)
        {
            HelpPage = "Abholpunkte festlegen";
            HasSelectUac = true;
            HasCreateUac = Impl.Instance.IsUacAllowed("Scenarios.Change");
            HasMoveUac = Impl.Instance.IsUacAllowed("Scenarios.Change");
            HasDeleteUac = Impl.Instance.IsUacAllowed("Scenarios.Change");
            HasDrawUac = false;

            SearchRadiusForArtificialNodes = searchRadiusForArtificialNodes;
            SearchRadiusForArtificialNeighbours = searchRadiusForArtificialNeighbours;
            // Without a given set a new active set is made; its Scenario is not assigned here, so
            // Create, Move and Delete report an error until it is.
            this.clusterSet = clusterSet ?? new ClusterSet() { IsActive = true };
        }

        #region Tool

        public override void Deactivate()
        {
            base.Deactivate();
            // Highlights are removed under Owner, or under the tool itself when there is no Owner,
            // the same key used by the other removal calls in this class.
            RenderingService.RemoveHighlightedPoints(this.Owner ?? this, selectedColor);
            if (clusterSet != null)
            {
                // On leaving, the cluster set is shown again, while its scenario and that
                // scenario's network are hidden.
                clusterSet.IsActive = true;
                if (clusterSet.Scenario != null)
                {
                    clusterSet.Scenario.IsActive = false;
                    RenderingService.UpdateLayerItem(clusterSet.Scenario, false);

                    if (clusterSet.Scenario.Network != null)
                        clusterSet.Scenario.Network.IsActive = false;
                }
            }
        }
        #endregion

        #region Select

        protected override void SelectImplementation(MapPoint p, IList<CollectionPoint> candidates)
        {
            // Item1 is the nearest candidate within ClickRadius, or null when none lies that
            // close.
            var collectionPoint = p.GetNearestPoint(candidates, ClickRadius).Item1;
            if (collectionPoint == null)
            {
                OnError(string.Format("Es wurde kein Punkt im Umkreis von {0} Metern gefunden!", ClickRadius));
                return;
            }

            // Clicking an already selected point deselects it, so repeated clicks on one point
            // toggle it.
            if (SelectedObjects.Contains(collectionPoint))
                SelectedObjects.Remove(collectionPoint);
            else
                SelectedObjects.AddLast(collectionPoint);

            OnSelected(SelectedObjects);
            OnMessage(StartupHint);
        }
        #endregion

        /// <summary>
        /// Reports an error when the cluster set has no scenario, which Create, Move and Delete need.
        /// </summary>
        private bool ScenarioMissing()
        {
            if (clusterSet.Scenario != null)
                return false;
            OnError("Es ist kein Szenario ausgewählt!");
            return true;
        }

        #region Create
        protected override void CreateImplementation(MapPoint p)
        {
            if (ScenarioMissing())
            {
                return;
            }
            if (!SelectedObjects.Any())
            {
                OnError("Wählen Sie zuerst mindestens eine Sammelstelle aus!");
                return;
            }

            foreach (var item in SelectedObjects)
            {
                var controller = new ScenarioController(Impl.Instance.Resources, clusterSet.Scenario);
                // Each selected point is linked separately to the same clicked position, and the
                // existing-node search radius is fixed at 1 here. A null node means neither an
                // existing nor an artificial node was found. This is reported, but the loop still
                // goes on for the other points.
                var node = controller.CreateArtificialLinks(item, new PointObject(p).Position, clusterSet.Scenario.Network, 1, SearchRadiusForArtificialNodes, SearchRadiusForArtificialNeighbours);
                if (node == null)
                    OnError("Es wurde kein Wegpunkt gefunden und kein künstlicher Wegpunkt wurde erstellt!");
            }

            RenderingService.UpdateLayerItem(clusterSet.Scenario, true);
            RenderingService.UpdateLayerItem(clusterSet, true);

            // The selection is replaced with an empty list once the links have changed, so the
            // next edit starts from a new selection.
            selectedObjects = new LinkedList<CollectionPoint>();
            RenderingService.RemoveHighlightedPoints(this.Owner ?? this, selectedColor);

            OnMoved(SelectedObjects);
        }
        #endregion
        #region Move

        protected override void MoveImplementation(MapPoint p)
        {
            if (ScenarioMissing())
            {
                return;
            }
            if (!SelectedObjects.Any())
            {
                OnError("Wählen Sie zuerst mindestens eine Sammelstelle aus!");
                return;
            }

            foreach (var item in SelectedObjects)
                ExecuteManualSelection(p, item);

            RenderingService.UpdateLayerItem(clusterSet.Scenario, true);
            RenderingService.UpdateLayerItem(clusterSet, true);
           
            selectedObjects = new LinkedList<CollectionPoint>();
            RenderingService.RemoveHighlightedPoints(this.Owner ?? this, selectedColor);

            OnMoved(SelectedObjects);
        }
        #endregion

        #region Delete
        protected override void DeleteImplementation(MapPoint p, IList<CollectionPoint> candidates)
        {
            if (ScenarioMissing())
            {
                return;
            }
            // Unlike selection, deletion looks at every candidate within ClickRadius, not only the
            // nearest.
            var candidatePointsWithDistance = p.GetNeighbourhoodPoints(candidates, ClickRadius);
            if (!candidatePointsWithDistance.Any())
            {
                OnError(string.Format("Es wurde kein Punkt im Umkreis von {0} Metern gefunden!", ClickRadius));
                return;
            }

            CollectionPoint selectedPoint = null;
            // The first neighbour contained in the scenario has its links removed, and that ends
            // the search. If no neighbour is in the scenario, nothing changes and no error is
            // raised.
            foreach (var item in candidatePointsWithDistance)
            {
                var candidate = item.Item1;
                if (clusterSet.Scenario.Contains(candidate))
                {
                    clusterSet.Scenario.RemoveLinks(candidate);
                    selectedPoint = candidate;
                    break;
                }
            }
            if (selectedPoint != null)
            {
                OnDeleteRequested(selectedPoint);

                RenderingService.UpdateLayerItem(clusterSet.Scenario, true);
                RenderingService.UpdateLayerItem(clusterSet, true);

                selectedObjects = new LinkedList<CollectionPoint>();
                RenderingService.RemoveHighlightedPoints(this.Owner ?? this, selectedColor);
            }
        }
        #endregion

        #region User interaction

        private void ExecuteManualSelection(MapPoint p, CollectionPoint collectionPoint)
        {
            var node = KDTreeController.Instance.GetNearestNodeNeighbor(new PointObject(p).Position, clusterSet.Scenario.Network, ClickRadius, true);
            if (node != null)
            {
                // Old links are removed first, so a point moved this way ends with one link to the
                // clicked node's arc. It gets a second link to the reverse arc when that arc is
                // served from both sides.
                clusterSet.Scenario.RemoveLinks(collectionPoint);
                clusterSet.Scenario.AddLink(collectionPoint, node.Arc, node);
                if (node.Arc.Type == ArcType.BothSides && node.Arc.Reverse != null)
                {
                    // On the reverse arc, the node nearest the chosen node is taken with no
                    // distance limit. If none is found, the forward link stays and only an error
                    // is reported.
                    var nearestReverseNode = node.Position.GetNearestPoint(node.Arc.Reverse.Nodes, double.MaxValue);
                    if (nearestReverseNode != null)
                        clusterSet.Scenario.AddLink(collectionPoint, node.Arc.Reverse, nearestReverseNode);
                    else
                        OnError("Für die Gegenfahrbahn konnte kein Wegpunkt gefunden werden.");
                }

            }
            else
                OnError(string.Format("Es wurde kein Punkt im Umkreis von {0} Metern gefunden!", ClickRadius));
        }
        #endregion

        #region Interface methods
        protected override string GetHint()
        {
            var hint = "Mit Klick Sammelstellen selektieren und mit Alt + Klick Abholpunkt löschen";
            if (SelectedObjects.Any())
            {
                hint = "Mit Shift + Klick neuen Abholpunkt erstellen und mit Strg + Klick auf bestehenden Abholpunkt verschieben";

                // Example: selected points at Main Street 7, Main Street 10 and Oak Lane 1 are
                // grouped as Main Street with 10 and 7 (sorted as strings, so 10 comes first) and
                // Oak Lane with 1. The selection count and this address list are then appended to
                // the hint.
                var collectionPointsByStreet = new Dictionary<string, List<string>>();
                foreach (var item in SelectedObjects)
                {
                    if (!collectionPointsByStreet.ContainsKey(item.Address.Street))
                        collectionPointsByStreet.Add(item.Address.Street, new List<string>());
                    collectionPointsByStreet[item.Address.Street].Add(item.Address.Housenumber);
                }
                var addresses = new StringBuilder();
                foreach (var item in collectionPointsByStreet.Keys)
                {
                    if (addresses.Length > 0)
                        addresses.Append(" ");
                    addresses.AppendFormat("{0} ", item);
                    addresses.AppendFormat(collectionPointsByStreet[item].OrderBy(s => s).ToStringList(','));
                }
                hint = string.Format("{0} - {1} Sammelstellen ausgewählt ({2})", hint, SelectedObjects.Count, addresses);
            }
            return hint;
        }
        #endregion
    }
}
