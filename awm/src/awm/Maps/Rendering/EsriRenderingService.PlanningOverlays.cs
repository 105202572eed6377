/*
 * Draws planning data onto ArcGIS graphics overlays: a cluster set with its collection points and
 * cluster names, a scenario's collection points coloured by how well they are linked, or one arc
 * route with its nodes, comments and transition marks. Each UpdateOverlay fills graphic slots in
 * order through GetGraphic and a running index, reusing graphics cached per business object in
 * ClusterSetGraphics or ScenarioGraphics, or taken from the overlay itself. Slots past the final
 * index are hidden rather than deleted. Only newly created graphics are collected, and they are
 * added to the overlay under lockObject at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Mapping.Labeling;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using MapPoint = zalnetec.awm.ArcGis.Objects.MapPoint;
using Polyline = zalnetec.awm.ArcGis.Objects.Polyline;
using LineObject = zalnetec.awm.Gis.LineObject;
using SimpleMarkerSymbolStyle = Esri.ArcGISRuntime.Symbology.SimpleMarkerSymbolStyle;
using Envelope = Esri.ArcGISRuntime.Geometry.Envelope;

namespace zalnetec.awm.Maps.Rendering
{
    public partial class EsriRenderingService
    {
        /// <summary>
        /// Rebuilds the cluster-set overlay for the current view; the collection point and cluster
        /// loops run in parallel and only gather graphic changes, which are then applied to the
        /// overlay in one locked step.
        /// </summary>
        private void UpdateOverlay(ClusterSet clusterSet, GraphicsOverlay overlay, ParallelOptions options)
        {
            var stopWatch = Stopwatch.StartNew();

            // Switching to a different cluster set drops every cached graphic; on the very first
            // call lastClusterSet is null and nothing is cleared.
            if (lastClusterSet != null && !lastClusterSet.Equals(clusterSet))
            {
                this.ClusterSetGraphics.Clear();
                overlay.Graphics.Clear();
            }

            lastClusterSet = clusterSet;

            // The scale is compared with DetailedRenderingZoomLevelThreshold below; values at or
            // under the threshold get links, yearly collections and bins as well.
            int scale = this.MapView.GetScaleAsInvertedGoogleMapsZoom();
            // The visible area is projected to WGS84 before the IsInView tests against object
            // extents.
            Envelope visibleArea = this.MapView.VisibleArea.Project(SpatialReferences.Wgs84).Extent;

            // Concurrent bags are used because both are filled from Parallel.ForEach bodies.
            var graphicsToAdd = new ConcurrentBag<Graphic>();
            var objectsToRemove = new ConcurrentBag<LayerObject>();

            // A hash set gives cheap membership checks inside the parallel removal loop.
            HashSet<CollectionPoint> scenarioCollectionPoints = clusterSet.Scenario.CollectionPoints.ToHashSet();

            //Remove outdated collection points
            Parallel.ForEach(this.ClusterSetGraphics, (kvp) =>
            {
                // Only collection points that are in view and no longer belong to the scenario are
                // queued for removal; off-screen stale entries keep their graphics until they come
                // into view.
                if (kvp.Key is CollectionPoint cp && visibleArea.IsInView(cp.Extent) && !scenarioCollectionPoints.Contains(kvp.Key))
                {
                    objectsToRemove.Add(cp);
                }
            });

            bool renderWithAllDetails = scale <= PrisatraLibraryConfiguration.Instance.Maps.DetailedRenderingZoomLevelThreshold;

            var clusteringController = new ClusteringController(Impl.Instance.Resources, dispatcher)
            {
                Scenario = clusterSet.Scenario,
                Clustering = clusterSet
            };

            // Each collection point keeps its own graphic list, and the render helpers take the
            // current slot index and return the next free one.
            Parallel.ForEach(clusterSet.Scenario.CollectionPoints, options, (collectionPoint) =>
            {
                // The point counts as visible if it or any of its linked nodes is in view, so
                // links that reach into the screen from an off-screen point are still drawn.
                var linkedLocations = clusterSet.Scenario.GetLinkNodes(collectionPoint).Select(n => n.Location).ToList();
                linkedLocations.Add(collectionPoint.Location);

                bool isInView = false;

                foreach (var l in linkedLocations)
                {
                    if (visibleArea.IsInView(l.Extent))
                    {
                        isInView = true;
                        break;
                    }
                }

                if (!isInView)
                {
                    return;
                }

                int index = 0;
                // The first visit creates an empty slot list; later visits reuse the graphics
                // already created for this point.
                if (!ClusterSetGraphics.TryGetValue(collectionPoint, out List<Graphic> graphicList))
                {
                    graphicList = new List<Graphic>();
                    ClusterSetGraphics.TryAdd(collectionPoint, graphicList);
                }
                else
                {
                    // Graphics that no longer sit in any overlay, for example after the overlay
                    // was cleared at the start, are pruned so the slots only hold live graphics.
                    graphicList.RemoveAll(g => g.GraphicsOverlay == null);
                }

                // When clustering is off or this point type is not selected, every cached graphic
                // of the point is hidden but kept for later passes.
                if (!RenderClusterSetConfiguration.RenderClustering || !RenderClusterSetConfiguration.RenderedCollectionPointTypes.Contains(collectionPoint.Type))
                {
                    foreach (var g in graphicList)
                    {
                        g.IsVisible = false;
                    }
                    return;
                }

                // The symbol position is offset geodetically by CoordinateRenderShift, with a
                // direction argument of 270 (90 * 3), and the same shifted location is used by
                // every helper below.
                MapPoint shiftedLocation = collectionPoint.Location.MoveGeodetic(PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, 90 * 3);
                List<Cluster> clusters = clusteringController.GetAssignedClusters(collectionPoint, false);

                // isAddable stays false when no cluster is selected, so the general-feasible block
                // further down then never runs.
                bool isAddable = false;
                if (RenderClusterSetConfiguration.SelectedCluster != null)
                {
                    isAddable = ClusterHelper.CanAdd(collectionPoint, RenderClusterSetConfiguration.SelectedCluster, true, !RenderClusterSetConfiguration.RenderOnlyCollectionPointsWithMatchingArcCategory);
                }

                //Clustering temporal infeasible/feasible
                if (clusters.Count == 0)
                {
                    // A point with no assigned cluster is drawn only when a cluster is selected,
                    // unassigned points are allowed and the selected cluster could take this
                    // point.
                    if (RenderClusterSetConfiguration.SelectedCluster != null && !RenderClusterSetConfiguration.RenderAssignedCollectionPointsOnly && isAddable)
                    {
                        if (RenderClusterSetConfiguration.RenderCollectionPoints)
                        {
                            index = RenderCollectionPoint(collectionPoint, shiftedLocation, null, null, graphicsToAdd, graphicList, index);
                        }

                        if (renderWithAllDetails)
                        {
                            if (RenderClusterSetConfiguration.RenderScenarioLinks)
                            {
                                index = RenderLinkNode(collectionPoint, shiftedLocation, clusterSet.Scenario, graphicsToAdd, graphicList, index);
                            }

                            if (RenderClusterSetConfiguration.RenderCollectionsPerYear)
                            {
                                index = RenderCollectionsPerYear(collectionPoint, shiftedLocation, graphicsToAdd, graphicList, index);
                            }

                            if (RenderClusterSetConfiguration.RenderBins)
                            {
                                index = RenderBins(collectionPoint, shiftedLocation, graphicsToAdd, graphicList, index);
                            }
                        }
                    }
                }
                else
                {
                    // The cluster used for styling is the selected one if it is active and
                    // assigned to this point; otherwise, unless only assigned points are rendered,
                    // it is the last active one. For example, with clusters [A inactive, B active,
                    // C active] and no selection, C is chosen.
                    Cluster target = null;

                    if (RenderClusterSetConfiguration.SelectedCluster != null && RenderClusterSetConfiguration.SelectedCluster.IsActive && clusters.Contains(RenderClusterSetConfiguration.SelectedCluster))
                    {
                        target = RenderClusterSetConfiguration.SelectedCluster;
                    }
                    else if (!RenderClusterSetConfiguration.RenderAssignedCollectionPointsOnly)
                    {
                        target = clusters.LastOrDefault(c => c.IsActive);
                    }

                    // With no target cluster nothing is drawn here, so the point's graphics end up
                    // hidden by the loop at the end.
                    if (target != null)
                    {
                        if (RenderClusterSetConfiguration.RenderCollectionPoints)
                        {
                            index = RenderCollectionPoint(collectionPoint, shiftedLocation, target, clusters, graphicsToAdd, graphicList, index);
                        }

                        if (renderWithAllDetails && RenderClusterSetConfiguration.RenderScenarioLinks)
                        {
                            index = RenderLinkNode(collectionPoint, shiftedLocation, clusterSet.Scenario, graphicsToAdd, graphicList, index);
                        }
                    }
                }

                //Clustering general feasible
                if (isAddable && !RenderClusterSetConfiguration.RenderAssignedCollectionPointsOnly)
                {
                    // An assigned point that the selected cluster could also take gets a second,
                    // uncoloured symbol in the next slots after the cluster-styled one.
                    if (RenderClusterSetConfiguration.RenderCollectionPoints)
                    {
                        index = RenderCollectionPoint(collectionPoint, shiftedLocation, null, null, graphicsToAdd, graphicList, index);
                    }

                    if (renderWithAllDetails)
                    {
                        if (RenderClusterSetConfiguration.RenderScenarioLinks)
                        {
                            index = RenderLinkNode(collectionPoint, shiftedLocation, clusterSet.Scenario, graphicsToAdd, graphicList, index);
                        }

                        if (RenderClusterSetConfiguration.RenderCollectionsPerYear)
                        {
                            index = RenderCollectionsPerYear(collectionPoint, shiftedLocation, graphicsToAdd, graphicList, index);
                        }

                        if (RenderClusterSetConfiguration.RenderBins)
                        {
                            index = RenderBins(collectionPoint, shiftedLocation, graphicsToAdd, graphicList, index);
                        }
                    }
                }

                //Hide remaining graphics
                for (int i = 0; i < graphicList.Count; i++)
                {
                    // Slots from index onward are hidden. For example, with index 3 and five
                    // cached graphics, slots 3 and 4 are hidden.
                    graphicList[i].IsVisible = i < index;
                }
            });

            //Render clusters
            Parallel.ForEach(clusteringController.Clustering.Clusters, options, (cluster) =>
            {
                // Cluster graphics are cached in the same dictionary as the collection points,
                // keyed by the cluster object.
                int index = 0;

                if (!ClusterSetGraphics.TryGetValue(cluster, out List<Graphic> graphicList))
                {
                    graphicList = new List<Graphic>();
                    ClusterSetGraphics.TryAdd(cluster, graphicList);
                }

                if (!RenderClusterSetConfiguration.RenderClustering)
                {
                    foreach (var g in graphicList)
                    {
                        g.IsVisible = false;
                    }
                    return;
                }

                // The label is anchored at the weighted centre of the cluster's collection points;
                // an empty centre, such as for a cluster without points, gets no label.
                var center = cluster.CollectionPoints.ToList().GetWeightedCenter(2);

                if (RenderClusterSetConfiguration.RenderClusterNames && !center.IsEmpty)
                {
                    var (graphic, added) = GetGraphic(graphicList, index++);

                    if (added)
                    {
                        graphicsToAdd.Add(graphic);
                    }

                    // A z-index of 100 keeps cluster names above the collection point symbols.
                    graphic.ZIndex = 100;
                    graphic.Geometry = center;
                    graphic.Symbol = new TextSymbol(cluster.Name, cluster.Color, 20, HorizontalAlignment.Left, VerticalAlignment.Middle)
                    {
                        FontWeight = FontWeight.Normal,
                        HaloColor = Color.White,
                        HaloWidth = 2,
                        OutlineColor = Color.Black,
                        OutlineWidth = 0.5
                    };
                }


                //Hide remaining graphics
                for (int i = 0; i < graphicList.Count; i++)
                {
                    graphicList[i].IsVisible = i < index;
                }
            });

            try
            {
                // Removals are resolved after the parallel loops, so the dictionary entries and
                // their graphics are taken out together.
                List<Graphic> graphicsToRemove = new List<Graphic>();
                foreach (var o in objectsToRemove)
                {
                    if (ClusterSetGraphics.TryRemove(o, out List<Graphic> gf))
                    {
                        graphicsToRemove.AddRange(gf);
                    }
                }

                // lockObject serializes the overlay changes made by all UpdateOverlay variants.
                lock (lockObject)
                {
                    overlay.Graphics.AddRange(graphicsToAdd);
                    overlay.Graphics.RemoveRange(graphicsToRemove);
                }
            }
            catch (Exception ex)
            { }

            stopWatch.Stop();
        }

        /// <summary>
        /// Rebuilds the scenario overlay: each visible, filtered collection point gets one marker
        /// whose colour, size and z-index reflect its link state, followed by its link graphics.
        /// </summary>
        private void UpdateOverlay(Scenario scenario, GraphicsOverlay overlay)
        {
            var stopWatch = Stopwatch.StartNew();

            int scale = this.MapView.GetScaleAsInvertedGoogleMapsZoom();
            Envelope visibleArea = this.MapView.VisibleArea.Project(SpatialReferences.Wgs84).Extent;
            var graphicsToAdd = new ConcurrentBag<Graphic>();

            // The scenario controller and its filtered point list are rebuilt only when the
            // scenario changes; otherwise the earlier filter result is reused.
            if (this.ScenarioController == null || !this.ScenarioController.Scenario.Equals(scenario))
            {
                this.ScenarioController = new ScenarioController(Impl.Instance.Resources, scenario);
                this.ScenarioController.UpdateFilteredCollectionPoints();
            }

            //render Collection points
            Parallel.ForEach(this.ScenarioController.FilteredCollectionPoints, (collectionPoint) =>
            {
                if (!visibleArea.IsInView(collectionPoint.Location.Extent))
                {
                    return;
                }
                LinkMode linkMode;

                // A point inside the scenario ends up CompletelyLinked or DefectLink depending on
                // IsCompletelyLinked; a point outside it is Unlinked.
                if (scenario.Contains(collectionPoint))
                {
                    linkMode = LinkMode.PartOfScenario;
                    if (scenario.IsCompletelyLinked(collectionPoint))
                    {
                        linkMode = LinkMode.CompletelyLinked;
                    }
                    else
                    {
                        linkMode = LinkMode.DefectLink;
                    }
                }
                else
                {
                    linkMode = LinkMode.Unlinked;
                }

                int zIndex;
                Color color;
                int size;

                // Higher z-index draws on top, so fully linked points (4) cover unlinked ones (3),
                // which cover defective ones (2).
                switch (linkMode)
                {
                    case LinkMode.CompletelyLinked:
                        {
                            zIndex = 4;
                            color = PrisatraLibraryConfiguration.Instance.Scenarios.CollectionPointColor;
                            size = PrisatraLibraryConfiguration.Instance.Scenarios.CollectionPointSize;
                            break;
                        }
                    case LinkMode.Unlinked:
                        {
                            zIndex = 3;
                            color = PrisatraLibraryConfiguration.Instance.Scenarios.UnlinkedCollectionPointColor;
                            size = PrisatraLibraryConfiguration.Instance.Scenarios.UnlinkedCollectionPointSize;
                            break;
                        }
                    case LinkMode.DefectLink:
                        {
                            zIndex = 2;
                            color = PrisatraLibraryConfiguration.Instance.Scenarios.DefectCollectionPointColor;
                            size = PrisatraLibraryConfiguration.Instance.Scenarios.DefectCollectionPointSize;
                            break;
                        }
                    case LinkMode.PartOfScenario:
                        {
                            zIndex = 1;
                            color = PrisatraLibraryConfiguration.Instance.Scenarios.DefectCollectionPointColor;
                            size = PrisatraLibraryConfiguration.Instance.Scenarios.DefectCollectionPointSize;
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                MapPoint location = collectionPoint.Location.MoveGeodetic(PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, 90 * 3);

                int renderIndex = 0;
                if (!ScenarioGraphics.TryGetValue(collectionPoint, out List<Graphic> graphicList))
                {
                    graphicList = new List<Graphic>();
                    ScenarioGraphics.TryAdd(collectionPoint, graphicList);
                }

                // Slot 0 always holds the link-state marker of the point.
                var (graphic, added) = GetGraphic(graphicList, renderIndex++);

                if (added)
                {
                    graphicsToAdd.Add(graphic);
                }

                // The offset of 11 puts these markers at 12 to 15.
                graphic.ZIndex = zIndex + 11;
                graphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, color, size);
                graphic.Geometry = location;

                // RenderLinkNode starts at slot 1, and its return value becomes the count of used
                // slots, which the hiding loop then uses.
                renderIndex = RenderLinkNode(collectionPoint, location, scenario, graphicsToAdd, graphicList, renderIndex++);

                //Hide remaining graphics
                for (int i = 0; i < graphicList.Count; i++)
                {
                    graphicList[i].IsVisible = i < renderIndex;
                }

            });

            try
            {
                lock (lockObject)
                {
                    // This pass only adds new graphics; cached ones are reused or hidden and never
                    // removed here.
                    overlay.Graphics.AddRange(graphicsToAdd);
                }
            }
            catch (Exception ex)
            { }

            stopWatch.Stop();
        }



        /// <summary>
        /// Draws one arc route using the overlay's own graphics as the slot list, so slot order
        /// follows the route: each section's line, then per node an optional marker and comment,
        /// then an optional transition mark.
        /// </summary>
        private void UpdateOverlay(ArcRoute arcRoute, GraphicsOverlay overlay)
        {
            var stopWatch = Stopwatch.StartNew();

            var graphicsToAdd = new List<Graphic>();
            // A snapshot of the existing graphics serves as the reusable slots, so slot i keeps
            // matching the same position in the route across calls.
            List<Graphic> graphics = overlay.Graphics.ToList();

            //Render line
            var lineColorBothSides = PrisatraLibraryConfiguration.Instance.ArcRoutes.LineColorBothSides;
            var lineColorRightSides = PrisatraLibraryConfiguration.Instance.ArcRoutes.LineColorRightSide;
            var lineThickness = PrisatraLibraryConfiguration.Instance.ArcRoutes.LineThickness;
            var renderArrows = PrisatraLibraryConfiguration.Instance.ArcRoutes.RenderArrows;

            int index = 0;

            // Street name labels read the Name attribute set on each arc graphic and are shown
            // only down to scale 20000; the old label definitions are cleared first so they do not
            // pile up.
            if (RenderClusterSetConfiguration.RenderStreetNames)
            {
                overlay.LabelDefinitions.Clear();

                var txt = new TextSymbol()
                {
                    Color = Color.Black,
                    HaloColor = Color.White,
                    HaloWidth = 100,
                    Size = 24
                };

                var lb = new LabelDefinition(new SimpleLabelExpression("[Name]"), txt)
                {
                    Placement = LabelingPlacement.Automatic,
                    LineConnection = LabelLineConnection.None,
                    OverrunStrategy = LabelOverrunStrategy.Exclude,
                    MinScale = 20000,
                };

                overlay.LabelDefinitions.Add(lb);
                overlay.LabelsEnabled = true;
            }
            else
            {
                overlay.LabelsEnabled = false;
            }



            for (int i = 0; i < arcRoute.Sections.Count; i++)
            {
                ArcRouteSection sec = arcRoute.Sections[i];
                // Arc nodes are converted to map points to build the section polyline.
                IEnumerable<MapPoint> points = sec.Arc.GetAllNodes(true).Select(n => new MapPoint(n.Longitude, n.Latitude));

                SimpleLineSymbol lineFill = new SimpleLineSymbol()
                {
                    MarkerPlacement = SimpleLineSymbolMarkerPlacement.End,
                    MarkerStyle = renderArrows ? SimpleLineSymbolMarkerStyle.Arrow : SimpleLineSymbolMarkerStyle.None,
                    Style = sec.Demand ? SimpleLineSymbolStyle.Solid : SimpleLineSymbolStyle.Dot,
                    Width = lineThickness
                };

                // Only right-side and both-sides arcs are supported; any other arc type throws.
                switch (sec.Arc.Type)
                {
                    case ArcType.RightSide:
                        lineFill.Color = lineColorRightSides;
                        break;
                    case ArcType.BothSides:
                        lineFill.Color = lineColorBothSides;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                var (arcGraphic, arcGraphicAdded) = GetGraphic(graphics, index++);

                if (arcGraphicAdded)
                {
                    graphicsToAdd.Add(arcGraphic);
                }

                arcGraphic.Geometry = new Polyline(points);
                arcGraphic.Symbol = lineFill;
                arcGraphic.ZIndex = 0;
                arcGraphic.Attributes["Name"] = sec.Arc.Address?.Street;

                foreach (var node in sec.Arc.GetAllNodes(true))
                {
                    // Node types without a render configuration get no marker, but still get a
                    // comment slot when comments are on.
                    PointBaseRenderConfiguration nodeRenderConfiguration = PrisatraLibraryConfiguration.Instance.ArcRoutes[node.Type];

                    if (nodeRenderConfiguration != null)
                    {
                        var (nodeGraphic, nodeGraphicAdded) = GetGraphic(graphics, index++);

                        if (nodeGraphicAdded)
                        {
                            graphicsToAdd.Add(nodeGraphic);
                        }

                        nodeGraphic.Geometry = new MapPoint(node.Location);
                        nodeGraphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, nodeRenderConfiguration.Color, nodeRenderConfiguration.Size);
                        nodeGraphic.ZIndex = 1;
                    }

                    //Render comments
                    if (RenderArcRouteConfiguration.RenderComments)
                    {
                        var (commentGraphic, commentGraphicAdded) = GetGraphic(graphics, index++);

                        if (commentGraphicAdded)
                        {
                            graphicsToAdd.Add(commentGraphic);
                        }

                        commentGraphic.Geometry = node.Location;
                        commentGraphic.Symbol = new TextSymbol(node.Comment, Color.Black, 12, HorizontalAlignment.Center, VerticalAlignment.Middle)
                        {
                            OffsetX = 10,
                            BackgroundColor = string.IsNullOrEmpty(node.Comment) ? Color.Transparent : Color.White
                        };

                        commentGraphic.ZIndex = 101;
                    }
                }

                // Consecutive sections are checked for their connection; a connection cost of
                // Int32.MaxValue marks the transition with a red X at the end of the current arc.
                if (i + 1 < arcRoute.Sections.Count)
                {
                    ArcRouteSection nextSec = arcRoute.Sections[i + 1];
                    ArcConnectionAttribute attribute = sec.Arc.GetConnectionAttributes(nextSec.Arc);

                    if (attribute != null && attribute.Costs == Int32.MaxValue)
                    {
                        var (transitionIndicatorGraphic, transitionIndicatorAdded) = GetGraphic(graphics, index++);

                        if (transitionIndicatorAdded)
                        {
                            graphicsToAdd.Add(transitionIndicatorGraphic);
                        }

                        transitionIndicatorGraphic.Geometry = sec.Arc.End.Location;
                        transitionIndicatorGraphic.Symbol = new TextSymbol("X", Color.Red, 30, HorizontalAlignment.Center, VerticalAlignment.Baseline)
                        {
                            OffsetX = 5,
                            OffsetY = 5,
                            FontWeight = FontWeight.Normal
                        };

                        transitionIndicatorGraphic.ZIndex = 100;
                    }
                }
            }

            //Hide remaining graphics
            for (int i = 0; i < graphics.Count; i++)
            {
                graphics[i].IsVisible = i < index;
            }

            // Unlike the other variants, this update is not wrapped in a try block, so an
            // exception from the overlay reaches the caller.
            lock (lockObject)
            {
                overlay.Graphics.AddRange(graphicsToAdd);
            }

            stopWatch.Stop();
        }

        /// <summary>
        /// Replaces the highlighted lines of a business object in the given colour: existing ones
        /// for that object and colour are removed first, then the new collection is added or
        /// updated.
        /// </summary>
        public void SetHighlightedLines<T>(object businessObject, ICollection<T> highlight, Color color, double? thickness = null, bool renderArrows = true)
            where T : LineObject
        {
            this.RemoveHighlightedLines(businessObject, color);
            this.AddOrUpdateHighlightedLines(businessObject, highlight, color, thickness, renderArrows);
        }

    }
}
