/*
 * Map tool that assigns pickup links in the road network to a scenario's collection points. Plain
 * clicks toggle collection points in and out of a selection list. Shift+click then links each
 * selected point to artificial nodes near the click, and Ctrl+click links each one to the nearest
 * existing network node. Alt+click removes the nearest scenario collection point through the
 * controller and leaves the selection as it is. Render circles the selected points and draws the
 * scenario over them, so the selection list is state shared between the click handlers and
 * drawing.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TGB = Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Scenarios
{
    public class ScenarioLinkTool : SelectPointObjectTool<CollectionPoint>
    {
        private ScenarioController controller;
        /// <summary>
        /// Points chosen by SelectImplementation and consumed, then cleared, by the next non-Alt
        /// modified click.
        /// </summary>
        private List<CollectionPoint> selectedCollectionPoints = new List<CollectionPoint>();
        private ScenarioRenderer scenarioRenderer = new ScenarioRenderer();

        /// <summary>
        /// The three radii are stored as properties; ExecuteCreateArtificial passes the
        /// artificial-node and neighbour radii on to the controller.
        /// </summary>
        public ScenarioLinkTool(ScenarioController controller, double searchRadiusForExistingNodes, double searchRadiusForArtificialNodes, double searchRadiusForArtificialNeighbours) : base("Abholpunkte festlegen", new List<CollectionPoint>())
        {
            this.controller = controller;
            
            HelpPage = "Abholpunkte festlegen";
            StartupHint = "Klicken zum Auswählen einer Sammelstelle, Shift+Klick um der Sammelstelle einen Abholpunkt zuzuordnen, Alt+Klick zum Entfernen des Abholpunktes";

            SearchRadiusForExistingNodes = searchRadiusForExistingNodes;
            SearchRadiusForArtificialNodes = searchRadiusForArtificialNodes;
            SearchRadiusForArtificialNeighbours = searchRadiusForArtificialNeighbours;
        }
        #region public properties
        public double SearchRadiusForExistingNodes { get; set; }
        public double SearchRadiusForArtificialNodes { get; set; }
        public double SearchRadiusForArtificialNeighbours { get; set; }

        #endregion
        #region public methods
        public override void KeyLeftMouseClick(Point p, TGB.LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Alt))
            { // remove existing link
                // Searches the scenario's own collection points, not the selection, within
                // ClickRadius of the click.
                CollectionPoint nearestCollectionPoint = KDTreeController.Instance.GetNearestNeighbour(c, ClickRadius, controller.Scenario.CollectionPoints);
                if (nearestCollectionPoint != null)
                {
                    controller.RemoveCollectionPoint(nearestCollectionPoint);
                }
                else
                {
                    OnError("Es wurde keine Sammelstelle im Umkreis von {0} Metern gefunden!", ClickRadius);
                }
            }
            else
            {
                // Shift and Ctrl actions both need a prior selection; this check runs before the
                // modifier is examined.
                if (selectedCollectionPoints.Count == 0)
                {
                    OnError("Wählen Sie zuerst zumindest eine Sammelstelle aus");
                    return;
                }
                if (IsKeyPressed(k, Keys.Shift))
                {
                    // Each selected point is linked on its own, all against the same click
                    // position.
                    foreach (CollectionPoint selectedCollectionPoint in selectedCollectionPoints)
                    {
                        if (CanCreateLink(selectedCollectionPoint))
                        {
                            ExecuteCreateArtificial(selectedCollectionPoint, c);
                        }
                    }
                }
                else if (IsKeyPressed(k, Keys.Control))
                {
                    foreach (CollectionPoint selectedCollectionPoint in selectedCollectionPoints)
                    {
                        ExecuteManualSelection(c, selectedCollectionPoint);
                    }
                }
                // The selection is cleared after every non-Alt modified click, including one with
                // a modifier other than Shift or Ctrl that performed no action.
                selectedCollectionPoints.Clear();
            }
        }

        #endregion
        #region protected methods
        protected override void SelectImplementation(TGB.LatLon c)
        {
            // Candidates are joined with the current selection so that a selected point can still
            // be hit, and so toggled off, even when it is not a candidate.
            List<CollectionPoint> nearestObjects = KDTreeController.Instance.GetNearestNeighbours(c, ClickRadius, Candidates.Union(selectedCollectionPoints).Distinct());
            if (nearestObjects == null)
            {
                OnError("Es wurde keine Sammelstelle gefunden!");
                return;
            }
            else
            {
                foreach (var cp in nearestObjects)
                {
                    // Toggle: clicking a point that is already selected removes it; clicking it
                    // again adds it back.
                    if (selectedCollectionPoints.Contains(cp))
                        selectedCollectionPoints.Remove(cp);
                    else
                        selectedCollectionPoints.Add(cp);
                }
                if (selectedCollectionPoints.Count > 1)
                {
                    // With several points selected, house numbers are grouped per street so that
                    // the message names each street once.
                    Dictionary<string, List<string>> houseNrs = new Dictionary<string, List<string>>();
                    foreach (var cp in selectedCollectionPoints)
                    {
                        // Address is dereferenced without a null check, so every selected point
                        // needs an address here.
                        if (!houseNrs.ContainsKey(cp.Address.Street))
                            houseNrs.Add(cp.Address.Street, new List<string>());
                        houseNrs[cp.Address.Street].Add(cp.Address.Housenumber);
                    }

                    StringBuilder messageStr = new StringBuilder();
                    foreach (var s in houseNrs.Keys)
                    {
                        if (messageStr.Length > 0)
                            messageStr.Append(" ");
                        messageStr.AppendFormat("{0} ", s);
                        messageStr.AppendFormat(houseNrs[s].ToStringList(','));
                    }
                    OnMessage("{0} wurden ausgewählt. Wählen Sie jetzt mit Shift+Klick den neuen Abholpunkt", messageStr.ToString());
                }
                else if (selectedCollectionPoints.Count == 1)
                {
                    OnMessage("{0} wurde ausgewählt. Wählen Sie jetzt mit Shift+Klick den neuen Abholpunkt", selectedCollectionPoints.First().Address.ToString());
                }
                else
                {
                    OnMessage("Keine Sammelstelle ausgewählt");
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Only rejects a null point; every non-null point passes.
        /// </summary>
        private bool CanCreateLink(CollectionPoint cp)
        {
            if (cp == null)
            {
                OnError("Es wurde keine Sammelstelle gefunden.");
                return false;
            }
            
            return true;
        }
        private void ExecuteCreateArtificial(CollectionPoint cp, TGB.LatLon clickPosition)
        {
            // A null result from the controller means no link could be made; one error is reported
            // per failing selected point.
            if (controller.CreateArtificialLinks(cp, clickPosition, controller.Scenario.Network, 1, SearchRadiusForArtificialNodes, SearchRadiusForArtificialNeighbours) == null)
            {
                OnError("Es wurde kein Wegpunkt gefunden und kein künstlicher Wegpunkt wurde erstellt");
            }
            
        }

        private void ExecuteManualSelection(TGB.LatLon clickPosition, CollectionPoint cp)
        {
            if (cp == null)
            {
                OnError("Wählen Sie zuerst eine Sammelstelle aus!");
                return;
            }

            // Snaps the click to the nearest existing network node within ClickRadius; no
            // artificial nodes are created on this path.
            Node nearestNodeInNetwork = KDTreeController.Instance.GetNearestNodeNeighbor(clickPosition, controller.Scenario.Network, ClickRadius, true);
            if (nearestNodeInNetwork != null)
            {
                controller.Scenario.GetLinks(cp);
                // Existing links of the point are removed before the new ones are added, so the
                // point ends up with one link, or two on a two-way arc.
                controller.Scenario.RemoveLinks(cp);
                controller.Scenario.AddLink(cp, nearestNodeInNetwork.Arc, nearestNodeInNetwork);
                // For an arc served from both sides, the point is also linked to the reverse arc
                // so that either direction can serve it.
                if (nearestNodeInNetwork.Arc.Type == ArcType.BothSides && nearestNodeInNetwork.Arc.Reverse != null)
                {
                    // Picks the reverse arc's node nearest to the chosen node, with no distance
                    // limit, so any reverse arc that has nodes yields a match.
                    var node2 = GisExtensions.GetNearestPoint(nearestNodeInNetwork.Position, nearestNodeInNetwork.Arc.Reverse.Nodes, double.MaxValue);
                    if (node2 != null)
                        controller.Scenario.AddLink(cp, nearestNodeInNetwork.Arc.Reverse, node2);
                    else
                        OnError("Für die Gegenfahrbahn konnte kein Wegpunkt gefunden werden.");
                }
            }
            else
            {
                OnError("Es wurde kein Wegpunkt in der Nähe gefunden");
            }
        }

        #endregion
        #region IRenderableObjectTool implementation
        public override void Render(Graphics graphics, TGB.RenderContext rc)
        {
            foreach (CollectionPoint cp in selectedCollectionPoints)
            {
                TGB.LatLon pickPoint = cp.Position;
                // A nonzero configured shift moves the marker that many meters toward bearing 270
                // (west); zero draws it at the point's stored position.
                if (PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift != 0)
                    pickPoint = TGB.MathUtil.MoveAhead(pickPoint, 270, PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, TGB.DistanceUnit.Meters);

                Point p = SyralorHelper.Convert(rc.Map, pickPoint, 0, 0);
                // A 2-pixel red circle, 20 pixels across, centred on the converted screen point.
                graphics.DrawEllipse(new Pen(Brushes.Red, 2), p.X - 10, p.Y - 10, 20, 20);
            }
            // Drawn after the selection circles, so the scenario appears on top of them.
            scenarioRenderer.Render(controller.Scenario, Candidates, graphics, rc);
        }
        #endregion
    }
}
