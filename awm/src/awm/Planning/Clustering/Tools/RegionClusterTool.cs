/*
 * Map tool for editing a cluster with a drawn lasso region. While the region is drawn, each left
 * click rebuilds clusterCopy, an empty copy of the cluster without vats that holds the addable
 * points inside the region, and Render shows its first-fraction totals next to the cluster's. A
 * modifier click closes the region and applies it: Shift adds the region's points, Alt removes the
 * cluster's points inside it, and Control moves them into a new cluster for a tour supplied by the
 * ClusterExtracted subscriber. Any other click only repeats the hint.
 */
using Zalnetec.Library.Extensions;
using zalnetec.awm.Syralor;
using zalnetec.awm.Maps.Tools.Geographic.Regions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Vehicles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zennetia.SyraLor;
using Zalnetec.Library.Controllers;

namespace zalnetec.awm.Planning.Clustering.Tools
{
    public class RegionClusterTool : DrawRegionTool
    {
        public bool ArcCategoryCanBeEmpty { get; set; }
        
        private readonly System.Drawing.Font font = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold);

        public RegionClusterTool(ClusteringController controller, Cluster cluster, ClusterAssignmentModeRequestedEventHandler handler, bool arcCategoryCanBeEmpty)
        {
            this.Name = "Sammelstellen zu Abfuhrgebiet über Lassofunktion hinzufügen, entfernen oder extrahieren";
            this.StartupHint = "Region erstellen und mit Shift + Klick zum Abfuhrgebiet hinzufügen, mit Alt + Klick aus Abfuhrgebiet entfernen, mit Strg + Klick aus dem Abfuhrgebiet extrahieren und als neues Abfuhrgebiet extrahieren";
            this.HelpPage = "Tourenplanung#Sammelstellen_hinzufügen,_entfernen_oder_extrahieren";
            this.controller = controller;
            this.cluster = cluster;
            // Created here as well so that Render has a preview object even before the first
            // click.
            this.clusterCopy = cluster.CreateEmptyCopy(copyVats: false);
            this.assignmentModeRequestedEventHandler = handler;
            this.ArcCategoryCanBeEmpty = arcCategoryCanBeEmpty;
        }

        private readonly ClusteringController controller;
        private readonly Cluster cluster;
        /// <summary>
        /// Used only for the '+' and '=' figures in Render, and replaced on every left click.
        /// </summary>
        private Cluster clusterCopy;
        private readonly ClusterAssignmentModeRequestedEventHandler assignmentModeRequestedEventHandler;

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            base.LeftMouseClick(p, c);

            if (this.region != null)
            {
                // The region takes the cluster's color at alpha 100, so the map beneath it stays
                // visible.
                this.region.Color = System.Drawing.Color.FromArgb(100, this.cluster.Color);
            }

            // Rebuilt from scratch on each click, so the preview matches the current outline
            // instead of accumulating points.
            this.clusterCopy = cluster.CreateEmptyCopy(copyVats: false);
            this.clusterCopy.Add(this.GetCollectionPointsInRegion(), null);
        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (this.region == null)
            {
                this.OnError("Sie müssen zuerst eine Region erstellen bevor Sie sie abschließen können!");
                return;
            }

            base.CloseRegion(c);
            this.OnUpdateMap();

            // Checked in this order, so a click with Shift held together with Alt or Control
            // counts as adding.
            if (base.IsKeyPressed(k, Keys.Shift))
            {
                this.AddToCluster();
                this.OnFinished();
            }
            else if (base.IsKeyPressed(k, Keys.Alt))
            {
                this.RemoveFromCluster();
                this.OnFinished();
            }
            else if (base.IsKeyPressed(k, Keys.Control))
            {
                this.ExtractFromCluster();
                this.OnFinished();
            }
            else
            {
                this.OnError(this.StartupHint);
            }
        }

        private List<Waste.CollectionPoints.CollectionPoint> GetCollectionPointsInRegion()
        {
            List<Waste.CollectionPoints.CollectionPoint> points = new();

            // Scans all points of the scenario, not only the cluster's, and keeps those inside the
            // region that ClusterHelper.CanAdd accepts; region must be non-null here.
            foreach (var cp in this.cluster.Set.Scenario.CollectionPoints)
            {
                if (this.region.Contains(cp.Position) && ClusterHelper.CanAdd(cp, this.cluster, checkIfAlreadyContained: true, this.ArcCategoryCanBeEmpty))
                {
                    points.Add(cp);
                }
            }
            return points;
        }

        public delegate Tour ClusterExtractedEventHandler();
        public event ClusterExtractedEventHandler ClusterExtracted;
        public event Action ClusterCreated;

        private void AddToCluster()
        {
            List<Waste.CollectionPoints.CollectionPoint> points = this.GetCollectionPointsInRegion();
            // Nothing is added unless the selection passes the interval check; selectedIntervals is then passed
            // on to every add.
            if (ClusterHelper.IsValidIntervalSelection(this.cluster, points.ToList(), out var selectedIntervals))
            {
                // These are the other clusters of the same set; region points already in one of
                // them are passed to the assignment handler.
                var clusters = new List<Cluster>(this.cluster.Set.Clusters);
                clusters.Remove(this.cluster);
                var clusterPoints = ClusterHelper.GetPointsInClusters(clusters, points);
                if (clusterPoints.Count > 0)
                {
                    // The handler returns the chosen mode and a selection, and both are passed on
                    // to FilterAndAssignPoints together with the region's points and the intervals
                    // from the check.
                    var assignmentChoice = this.assignmentModeRequestedEventHandler.Invoke("Einige Sammelstellen sind bereits in anderen Abfuhrgebieten vorhanden", clusterPoints.Keys);
                    ClusterHelper.FilterAndAssignPoints(assignmentChoice.Item1, this.cluster, points, clusterPoints, assignmentChoice.Item2.ToList(), selectedIntervals);
                }
                else
                {
                    this.cluster.Add(points, selectedIntervals);
                }
            }
        }

        private IEnumerable<Waste.CollectionPoints.CollectionPoint> RemoveFromCluster()
        {
            List<Waste.CollectionPoints.CollectionPoint> removing = new();

            // Points are collected first and removed in one call after the loop, so the cluster's
            // collection is not changed while it is being enumerated; the same list is returned
            // for ExtractFromCluster.
            foreach (var cp in this.cluster.CollectionPoints)
            {
                if (this.region.Contains(cp.Position))
                {
                    removing.Add(cp);
                }
            }
            this.cluster.Remove(removing);
            return removing;
        }

        private void ExtractFromCluster()
        {
            // Without a subscriber nothing happens and no error is shown; with several
            // subscribers, the tour comes from the last one invoked.
            if (this.ClusterExtracted != null)
            {
                var tour = this.ClusterExtracted();
                if (tour != null)
                {
                    // Removal happens only after a tour has arrived, so a null answer leaves the
                    // cluster unchanged. The new cluster inherits the first-fraction settings and
                    // collections per year, is activated, and receives the removed points without
                    // intervals.
                    var removing = this.RemoveFromCluster();
                    var newCluster = this.controller.CreateCluster(tour, null, false, true, false);
                    newCluster.FirstFraction = this.cluster.FirstFraction;
                    newCluster.FirstFractionWeightCalculationType = this.cluster.FirstFractionWeightCalculationType;
                    newCluster.FirstFractionStaticWeight = this.cluster.FirstFractionStaticWeight;
                    newCluster.CollectionsPerYear = this.cluster.CollectionsPerYear;
                    newCluster.IsActive = true;
                    newCluster.Add(removing, null);
                    ClusterCreated?.Invoke();
                }
                else
                {
                    this.OnError("Es wurde keine gültige Tour übergeben!");
                }
            }
        }

        public override void Render(System.Drawing.Graphics graphics, RenderContext rc)
        {
            base.Render(graphics, rc);
            if (this.region != null)
            {
                // The text is drawn at the centre of the region's bounding box and skipped when
                // that centre is not valid.
                LatLon center = this.region.GetBoundingBox().Center;
                if (center.IsReallyValid())
                {
                    var builder = new System.Text.StringBuilder();
                    int count = this.clusterCopy.FirstFractionVatCount;
                    // Weight and volume are divided by 1000 for the t and m³ labels. Example: a
                    // cluster weight of 12000 and a preview weight of 3500 give +3.5 t and =15.5
                    // t.
                    double weight = this.clusterCopy.FirstFractionWeight / 1000;
                    double volume = this.clusterCopy.FirstFractionVolume / 1000;
                    builder.AppendFormat("+{0} Behälter {1} t to {2} m³\r\n", count, weight.ToInvariantString(2), volume.ToInvariantString(2));

                    int totalCount = this.cluster.FirstFractionVatCount + this.clusterCopy.FirstFractionVatCount;
                    double totalWeight = (this.cluster.FirstFractionWeight + this.clusterCopy.FirstFractionWeight) / 1000;
                    double totalVolume = (this.cluster.FirstFractionVolume + this.clusterCopy.FirstFractionVolume) / 1000;
                    builder.AppendFormat("={0} Behälter {1} t to {2} m³\r\n", totalCount, totalWeight.ToInvariantString(2), totalVolume.ToInvariantString(2));

                    var p = rc.Map.Convert(center);
                    graphics.DrawString(builder.ToString(), this.font, System.Drawing.Brushes.Black, p.X, p.Y);
                }
            }
        }
    }
}
