/*
 * Draws the clustering view of a map: optionally the road network, the routes of clusters whose
 * route is active, collection point markers coloured by cluster membership, and cluster names.
 * Render is the per-draw entry point and runs only when RenderClustering is set and the scenario
 * has a network. For each visible collection point it decides whether the point is assigned, which
 * cluster colour to show, and whether the point could join the current cluster. It then hands off
 * to the marker and label helpers. Brushes and pens are cached per colour across calls, and the
 * marker size is re-read from the configuration object whenever that object raises
 * PropertyChanged.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using Zennetia.SyraLor;
using RC = Zennetia.SyraLor.RenderContext;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Maps.Rendering
{
    /// <summary>
    /// Of all the flags, only RenderClustering raises a change notification; the others are plain
    /// auto-properties or pass through to the scenario renderer.
    /// </summary>
    public class ClusteringRenderer : PropertyChangedNotifier
    {
        /// <summary>
        /// Diameter in pixels of markers for assigned points. The constructor first takes it from
        /// the configuration object, then overwrites it with the global clustering setting, so the
        /// global value holds until the configuration raises PropertyChanged.
        /// </summary>
        private int collectionPointSize;

        private ClusteringConfiguration configuration;

        private Pen wasteFlowPen;

        private bool renderClustering;

        public bool RenderClustering
        {
            get
            {
                return this.renderClustering;
            }
            set
            {
                // The notification is raised on every assignment, even when the value does not
                // change.
                renderClustering = value;
                OnPropertyChanged(nameof(this.RenderClustering));
            }
        }

        /// <summary>
        /// Read only in the pie-slice branch of RenderCollectionPointIcon, where it replaces every
        /// slice colour with AllClusterBrush.
        /// </summary>
        public bool RenderAllClustersInOneColor { get; set; }

        public bool RenderCollectionPoints { get; set; }

        /// <summary>
        /// When set, and type icons are off and the caller does not force a brush, a marker becomes
        /// a pie with one equal slice per assigned cluster.
        /// </summary>
        public bool RenderAllAssignedClusterColors { get; set; }

        /// <summary>
        /// Passed inverted as the last argument of ClusterHelper.CanAdd, so setting it narrows
        /// which points count as addable to the current cluster.
        /// </summary>
        public bool RenderOnlyCollectionPointsWithMatchingArcCategory { get; set; }

        public bool RenderCollectionsPerYear { get; set; }

        public bool RenderBins { get; set; }

        /// <summary>
        /// When set, unassigned candidate markers are hidden, and assigned points are coloured only
        /// if they belong to the active current cluster.
        /// </summary>
        public bool RenderAssignedCollectionPointsOnly { get; set; }

        /// <summary>
        /// Stored in the scenario renderer rather than here, and raises no change notification.
        /// </summary>
        public bool RenderScenarioLinks
        {
            get
            {
                return this.scenarioRenderer.RenderLinks;
            }
            set
            {
                this.scenarioRenderer.RenderLinks = value;
            }
        }

        public bool RenderRoadNetwork
        {
            get
            {
                return this.scenarioRenderer.RenderRoadNetwork;
            }
            set
            {
                this.scenarioRenderer.RenderRoadNetwork = value;
            }
        }

        public bool RenderCollectionPointTypeIcons { get; set; }

        /// <summary>
        /// A point is drawn only if its type is in this list. The constructor starts it empty, so
        /// no collection points appear until types are added.
        /// </summary>
        public List<CollectionPointType> RenderedCollectionPointTypes { get; set; }

        public bool RenderClusterNames { get; set; }

        private Font font = new Font("Arial", 14, FontStyle.Bold);

        private Font collectionsPerYearFont = new Font("Arial Narrow", 10, FontStyle.Regular);

        private RoadNetworkRenderer roadNetworkRenderer = new RoadNetworkRenderer(PrisatraLibraryConfiguration.Instance.RoadNetworks, PrisatraLibraryConfiguration.Instance.Intersections);

        private ArcRouteRenderer arcRouteRenderer = new ArcRouteRenderer(PrisatraLibraryConfiguration.Instance.ArcRoutes);

        private CollectionPointRenderer collectionPointRenderer = new CollectionPointRenderer();

        private ScenarioRenderer scenarioRenderer = new ScenarioRenderer();

        private RegionRenderer regionRenderer = new RegionRenderer();

        /// <summary>
        /// Caches keyed by colour. They grow by one entry per distinct colour requested and are
        /// kept for the renderer's lifetime.
        /// </summary>
        Dictionary<Color, SolidBrush> brushes = new Dictionary<Color, SolidBrush>();
        Dictionary<Color, Pen> pens = new Dictionary<Color, Pen>();

        public ClusteringRenderer(ClusteringConfiguration configuration)
        {
            // The scenario renderer draws only link lines for this view, so RenderRoadNetwork
            // reads false until it is set.
            scenarioRenderer.RenderRoadNetwork = false;
            scenarioRenderer.RenderCollectionPoints = false;

            RenderedCollectionPointTypes = new List<CollectionPointType>();

            this.configuration = configuration;
            // Subscribing keeps collectionPointSize in step with later configuration edits. The
            // immediate update is then overwritten by the global setting a few lines down.
            this.configuration.PropertyChanged += configuration_PropertyChanged;
            UpdateRenderingConfiguration();
            wasteFlowPen = new Pen(Color.FromArgb(128, Color.Red), 15);
            wasteFlowPen.EndCap = LineCap.ArrowAnchor;

            // This overrides the value just copied from the configuration object.
            collectionPointSize = PrisatraLibraryConfiguration.Instance.Clustering.CollectionPointSize;
            RenderAllAssignedClusterColors = PrisatraLibraryConfiguration.Instance.Clustering.DefaultRenderAllAssignedClusterColors;
            RenderCollectionPointTypeIcons = PrisatraLibraryConfiguration.Instance.Clustering.DefaultRenderCollectionPointTypeIcons;
            AllClusterBrush = new SolidBrush(Color.Green);
        }

        void configuration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateRenderingConfiguration();
        }

        private void UpdateRenderingConfiguration()
        {
            collectionPointSize = configuration.CollectionPointSize;
        }

        /// <summary>
        /// Lazily creates one brush per colour and reuses it on later calls, e.g. the first request
        /// for Red adds an entry and every later Red request returns that same brush.
        /// </summary>
        private SolidBrush GetBrush(Color color)
        {
            if (!brushes.ContainsKey(color))
                brushes.Add(color, new SolidBrush(color));
            return brushes[color];
        }

        /// <summary>
        /// Same caching as GetBrush, with pens fixed at width 2.
        /// </summary>
        private Pen GetPen(Color color)
        {
            if (!pens.ContainsKey(color))
                pens.Add(color, new Pen(color, 2));
            return pens[color];
        }

        public SolidBrush AllClusterBrush { get; set; }

        /// <summary>
        /// Chooses one of three marker styles. Type icons win and use the point type's own size,
        /// ignoring size. Otherwise a forced brush, or RenderAllAssignedClusterColors being off,
        /// gives a solid disc. Only the remaining case splits the disc by assigned clusters.
        /// </summary>
        private void RenderCollectionPointIcon(CollectionPoint point, List<zalnetec.awm.Planning.Clustering.Cluster> assignedClusters, Graphics graphics, int x, int y, int size, Brush brush, Pen pen, bool forceBrush)
        {            
            if (RenderCollectionPointTypeIcons)
            {
                collectionPointRenderer.RenderCollectionPointIcon(point, graphics, x, y, point.Type.Size, brush, pen);
            }
            else if (forceBrush || !RenderAllAssignedClusterColors)
            {
                // Centres a circle of diameter size on x,y, e.g. x=100, size=8 gives a box from 96
                // to 104.
                graphics.FillEllipse(brush, (float)(x - (size / 2f)), (float)(y - (size / 2d)), (float)size, (float)size);
            }
            else
            {
                // Callers reach this branch only for assigned points, so the list has at least one
                // cluster. With three clusters each slice spans 120 degrees; GDI+ starts at the
                // positive x-axis and sweeps clockwise.
                var clusterCount = Math.Max(1, assignedClusters.Count);
                double curAngle = 0;
                double anglesPerCluster = 360d / clusterCount;
                for (int i = 0; i < clusterCount; i++)
                {
                    Brush b = GetBrush(assignedClusters[i].Color);
                    if (RenderAllClustersInOneColor)
                        b = AllClusterBrush;
                    graphics.FillPie(b, (float)(x - (size / 2f)), (float)(y - (size / 2d)), (float)size, (float)size, (float)curAngle, (float)anglesPerCluster);
                    curAngle += anglesPerCluster;
                }
            }
        }

        /// <summary>
        /// Paints in order: road network, active routes, collection points, then cluster names.
        /// Later layers therefore cover earlier ones.
        /// </summary>
        public void Render(zalnetec.awm.Planning.Clustering.ClusteringController controller, zalnetec.awm.Planning.Clustering.Cluster currentCluster, Graphics graphics, RC rc)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Labels and link lines are drawn only when the map zoom is below the configured
            // threshold; markers are drawn regardless.
            bool detailedRendering = rc.Map.Zoom < PrisatraLibraryConfiguration.Instance.Maps.DetailedRenderingZoomLevelThreshold;

            // cpSize is the diameter for coloured markers. offset, half of it truncated to int
            // (e.g. 11 gives 5), is the diameter of the smaller black candidate markers.
            var cpSize = collectionPointSize;
            var offset = (int)(collectionPointSize / 2d);

            int yOffsetCommon = 0; // a y offset that is used to move following labels by the height of a line of text 
            int yOffsetUnique = 0;
            // The bins label sits at y+8. When it is shown, the collections-per-year label,
            // normally at y+12, moves down by 20 to y+32 so the two do not overlap.
            if (RenderBins)
            {
                yOffsetCommon += 20;
                yOffsetUnique += 20;
            }
            if (RenderCollectionsPerYear)
            {
                yOffsetUnique += 20;
            }
            #region Rendering part

            if (RenderClustering && controller.Scenario.Network != null)
            {
                BoundingBox mapBounds = rc.Map.GetBoundingBox();

                if (RenderRoadNetwork)
                {
                    roadNetworkRenderer.Render(controller.Scenario.Network, graphics, rc);
                }                

                // Routes are drawn before markers so markers stay visible on top of them.
                foreach (var cluster in controller.Clustering.Clusters)
                {
                    if (cluster.Route != null && cluster.Route.IsActive)
                    {
                        arcRouteRenderer.Render(cluster.Route, graphics, rc);
                    }
                }
                if (RenderCollectionPoints)
                {    
                    #region Render Collection Points            

                    // Iterates over a copy of the collection.
                    foreach (var cp in controller.Scenario.CollectionPoints.ToList())
                    {
                        // The point counts as on-screen when its own position or any of its link
                        // node positions lies inside the map bounds.
                        var positions = controller.Scenario.GetLinkNodes(cp).Select(x => x.Position).ToList();
                        // the Start and End positions of a link need to be added, so that the link passes the border of the map boundingbox
                        positions.Add(cp.Position);

                        bool linkPassesThroughBoundingBox = false;
                        foreach (var latLon in positions)
                        {
                            if (mapBounds.Contains(latLon))
                            {
                                linkPassesThroughBoundingBox = true;
                                break;
                            }
                        }
                        if (linkPassesThroughBoundingBox)
                        {
                            // The type filter is applied after the bounds test, so hidden types
                            // are skipped only once they are known to be in view.
                            if (!RenderedCollectionPointTypes.Contains(cp.Type))
                                continue;

                            // The shift is in feet and is skipped entirely when the configured
                            // value is zero.
                            LatLon markerCoordinates = cp.Position;
                            // move the collection point marker away from the street track to show that the collector must go down a street that is not part of the arc route.
                            if (PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift != 0)
                            {     
                                // we always move to the right side of the street and display a little bit away from the exact position
                                markerCoordinates = MathUtil.MoveAhead(markerCoordinates, 270, PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, DistanceUnit.Feet);
                            }                        
                            // Converts the possibly shifted geographic position to pixel
                            // coordinates, which every later drawing call for this point uses.
                            var position = SyralorHelper.Convert(rc.Map, markerCoordinates);
                            bool canBeAdded = false;
                            // Without a current cluster, canBeAdded stays false, so no black
                            // candidate markers or their labels are drawn.
                            if (currentCluster != null)
                            {
                                // When only matching arc categories are wanted, an arc without a
                                // category no longer counts as a match.
                                canBeAdded = ClusterHelper.CanAdd(cp, currentCluster, true, !RenderOnlyCollectionPointsWithMatchingArcCategory);                            
                            }
                            var clusters = controller.GetAssignedClusters(cp);
                            if (clusters.Count == 0)
                            {
                                // not added to a cluster yet

                                // render marker in black                    
                                // if current cluster is set, render as part of current cluster
                                // otherwise render as "not part of any cluster"
                                if (currentCluster != null && !RenderAssignedCollectionPointsOnly && canBeAdded)
                                {
                                    // For unassigned candidates, labels and links are limited to
                                    // detailed zoom, but the black marker below is always drawn.
                                    if (detailedRendering)
                                    {                                        
                                        if (RenderCollectionsPerYear)
                                        {
                                            DoRenderCollectionsPerYear(graphics, cp, position, currentCluster, yOffsetCommon);
                                        }
                                        if (RenderBins)
                                        {
                                            DoRenderBins(graphics, cp, position, currentCluster);
                                        }                                        
                                        if (RenderScenarioLinks)
                                        {
                                            scenarioRenderer.Render(position.X, position.Y, currentCluster.Set.Scenario.GetLinkNodes(cp), graphics, rc);
                                        }
                                    }

                                    // forceBrush keeps this a plain black disc of the smaller
                                    // diameter even when multi-colour rendering is on; type icons
                                    // still take precedence.
                                    RenderCollectionPointIcon(cp, clusters, graphics, position.X, position.Y, offset, Brushes.Black, Pens.Black, true);
                                }
                            }
                            else
                            {
                                // it has been added to a cluster
                                zalnetec.awm.Planning.Clustering.Cluster renderedCluster = null;
                                // The current cluster takes priority only when it is active and
                                // actually contains the point.
                                if ((currentCluster != null) && (currentCluster.IsActive) && (clusters.Contains(currentCluster)))
                                {
                                    // render the current cluster instead					
                                    renderedCluster = currentCluster;
                                }
                                else
                                {
                                    // render another belongs to cluster in it's color
                                    if (!RenderAssignedCollectionPointsOnly)
                                    {
                                        // Falls back to the last active assigned cluster, e.g. [A
                                        // inactive, B active, C active] gives C. If none is
                                        // active, no coloured marker is drawn.
                                        renderedCluster = clusters.Where(x=> x.IsActive).LastOrDefault();
                                    }
                                }

                                if (renderedCluster != null)
                                {
                                    if (RenderScenarioLinks && detailedRendering)
                                    {
                                        scenarioRenderer.Render(position.X, position.Y, controller.Scenario.GetLinkNodes(cp), graphics, rc);
                                    }
                                    // Full-size marker with forceBrush false, so this is the one
                                    // call site that can produce pie slices.
                                    RenderCollectionPointIcon(cp, clusters, graphics, position.X, position.Y, cpSize, GetBrush(renderedCluster.Color), GetPen(renderedCluster.Color), false);

                                }

                                // if current cluster does not contain this collectionpoint => but collectionpoint "can be added", render marker in black using alternative size
                                if (canBeAdded && !RenderAssignedCollectionPointsOnly)
                                {
                                    if (RenderScenarioLinks && detailedRendering)
                                    {
                                        scenarioRenderer.Render(position.X, position.Y, controller.Scenario.GetLinkNodes(cp), graphics, rc);
                                    }
                                    RenderCollectionPointIcon(cp, clusters, graphics, position.X, position.Y, offset, Brushes.Black, Pens.Black, true);

                                    if(detailedRendering && currentCluster != null)
                                    {
                                        if (RenderCollectionsPerYear)
                                        {
                                            DoRenderCollectionsPerYear(graphics, cp, position, currentCluster, yOffsetCommon);
                                        }
                                        if (RenderBins)
                                        {
                                            DoRenderBins(graphics, cp, position, currentCluster);
                                        }
                                    }
                                }                            
                            }
                        }
                    }

                    #endregion
                }

                #region Render Cluster Names
                // Names are drawn only for clusters whose centre passes IsReallyValid, with the
                // text's top-left corner at the centre's pixel position.
                if (RenderClusterNames)
                {
                    foreach (var cluster in
                        controller.Clustering.Clusters
                        .Where(x => x.Center.IsReallyValid()))
                    {
                        graphics.DrawString(cluster.Name, font, Brushes.Black, (PointF)SyralorHelper.Convert(rc.Map, cluster.Center));
                    }
                }
                #endregion
                #endregion
            }
            stopwatch.Stop();
        }

        /// <summary>
        /// Lists the distinct collections-per-year values of the point's vats that match the
        /// cluster's first fraction, sorted ascending. For example, values 52, 26 and 52 render as
        /// "26,52" on a white box with 2 px padding.
        /// </summary>
        private void DoRenderCollectionsPerYear(Graphics graphics, CollectionPoint cp, Point p, zalnetec.awm.Planning.Clustering.Cluster currentCluster, int offset)
        {
            // Returns early so that the fraction filter below never receives a null fraction.
            if (currentCluster.FirstFraction == null)
            {
                //This can happen when the result manager and the clustering ids are both 0 and not defined (equal to null)
                //However, this is a problem in evaluation and this cluster should not exist
                return;
            }

            var cpsPerYears = cp.Vats.Where(v => FractionHelper.IsEqualOrInHierarchy(v.Fraction, currentCluster.FirstFraction))
                .Select(v => v.CollectionsPerYear)
                .Distinct()
                .OrderBy(c => c)
                .ToList();
            string renderText = string.Join(",", cpsPerYears);
            SizeF size = graphics.MeasureString(renderText, collectionsPerYearFont);
            // The horizontal placement uses the global CollectionPointSize rather than the
            // collectionPointSize field.
            graphics.FillRectangle(Brushes.White, p.X + PrisatraLibraryConfiguration.Instance.Clustering.CollectionPointSize, p.Y + 12 + offset, size.Width + 2, size.Height + 2);
            graphics.DrawString(renderText, collectionsPerYearFont, Brushes.Black, p.X + PrisatraLibraryConfiguration.Instance.Clustering.CollectionPointSize + 2, p.Y + 13 + offset);
        }

        /// <summary>
        /// Counts the matching vats per volume and renders them in ascending volume order. For
        /// example, volumes 240, 120 and 240 give "1x 120,2x 240".
        /// </summary>
        private void DoRenderBins(Graphics graphics, CollectionPoint cp, Point p, zalnetec.awm.Planning.Clustering.Cluster currentCluster)
        {
            if (currentCluster.FirstFraction == null)
            {
                //This can happen when the result manager and the clustering ids are both 0 and not defined (equal to null)
                //However, this is a problem in evaluation and this cluster should not exist
                return;
            }

            // Keyed by vat volume; the value is the number of matching vats with that volume.
            Dictionary<int, int> bins = new Dictionary<int, int>();
            foreach (var vat in cp.Vats)
            {
                if ((currentCluster != null && FractionHelper.IsEqualOrInHierarchy(vat.Fraction, currentCluster.FirstFraction)))
                {
                    if (!bins.ContainsKey(vat.Volume))
                        bins.Add(vat.Volume, 0);
                    bins[vat.Volume]++;
                }
            }

            var sb = new StringBuilder();
            foreach (var x in bins.Keys.OrderBy(v => v))
            {
                sb.AppendFormat("{0}x {1},", bins[x], x);
            }
            // Removes the trailing comma left by the last AppendFormat. When no vat matches, the
            // string stays empty.
            if (sb.Length > 0)
                sb.Length = sb.Length - 1;

            SizeF size = graphics.MeasureString(sb.ToString(), collectionsPerYearFont);
            // Drawn at a fixed y+8, above the collections-per-year label, which is shifted down
            // when bins are shown.
            graphics.FillRectangle(Brushes.White, p.X + PrisatraLibraryConfiguration.Instance.Clustering.CollectionPointSize, p.Y + 8, size.Width + 4, size.Height);
            graphics.DrawString(sb.ToString(), collectionsPerYearFont, Brushes.Black, p.X + PrisatraLibraryConfiguration.Instance.Clustering.CollectionPointSize + 2, p.Y + 8);
        }
    }
}
