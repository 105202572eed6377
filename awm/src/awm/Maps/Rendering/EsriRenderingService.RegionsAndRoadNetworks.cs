/*
 * Draws geographic regions, road networks and intersection collections into ArcGIS graphics
 * overlays, reusing existing Graphic objects across redraws rather than rebuilding them. A region
 * uses a fixed layout of graphics in its overlay. A road network keeps a per-network cache of
 * graphic lists keyed by arcs, nodes and intersections, renders visible arcs in parallel, and then
 * applies additions and removals to the overlay in one step. Intersections get one cached graphic
 * each. Every change to an overlay's graphics collection is made under the shared lockObject, and
 * the parallel loops only collect new graphics until then.
 */
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Zalnetec.Library.Configuration;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zennetia.SyraLor;
using zalnetec.awm.Geographic.Regions;
using MapPoint = zalnetec.awm.ArcGis.Objects.MapPoint;
using Polygon = zalnetec.awm.ArcGis.Objects.Polygon;
using SimpleMarkerSymbolStyle = Esri.ArcGISRuntime.Symbology.SimpleMarkerSymbolStyle;
using Envelope = Esri.ArcGISRuntime.Geometry.Envelope;

namespace zalnetec.awm.Maps.Rendering
{
    public partial class EsriRenderingService
    {
        /// <summary>
        /// Keeps the overlay in a fixed layout: index 0 is the label point, index 1 the polygon,
        /// and indices 2 onward hold one marker per coordinate. Existing graphics are reused, and
        /// only their geometry and symbols are reassigned.
        /// </summary>
        private void UpdateOverlay(GeographicRegion region, GraphicsOverlay overlay)
        {
            Stopwatch sw = Stopwatch.StartNew();
            
            List<Graphic> locs = new List<Graphic>();

            // A region with 5 coordinates needs 7 graphics, and an overlay with any other count is
            // cleared and refilled. region.Count must match the number of coordinates returned, so
            // that locs[index] stays in range below.
            if (overlay.Graphics.Count != region.Count + 2)
            {
                locs.AddRange(region.GetCoordinates().Select(_ => new Graphic()));

                // Clearing and refilling under lockObject means code that changes overlay graphics
                // under the same lock never sees a half-built layout.
                lock (lockObject)
                {
                    overlay.Graphics.Clear();
                    overlay.Graphics.Add(new Graphic()); // add point at label position
                    overlay.Graphics.Add(new Graphic()); // add polyggon
                    overlay.Graphics.AddRange(locs);
                }
            }

            var text = overlay.Graphics.First();
            var polyGraphic = overlay.Graphics.Skip(1).Take(1).Single();
            locs = overlay.Graphics.Skip(2).ToList();

            // Marker size is 4 when the region ignores user configuration. Otherwise it is the
            // configured PointSize when points are enabled, or 0, which hides the markers but
            // keeps their graphics in place.
            var pointSymbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, System.Drawing.Color.FromArgb(255, region.Color), region.IgnoreUserConfiguration ? 4 : (RenderGeographicRegionConfiguration.RenderPoints ? PrisatraLibraryConfiguration.Instance.Regions.PointSize : 0));

            var index = 0;
            var points = new List<MapPoint>();

            // Coordinates are walked in order, so the i-th marker and the i-th polygon vertex come
            // from the same coordinate.
            foreach (var location in region.GetCoordinates())
            {
                MapPoint point = new MapPoint(location.Lon, location.Lat);
                Graphic markerGraphic = locs[index];

                markerGraphic.Geometry = point;
                markerGraphic.Symbol = pointSymbol;
                points.Add(point);

                index++;
            }

            var polygon = new Polygon(points);

            // When the configuration is honoured and edges are disabled, the Null style leaves the
            // outline undrawn. Ignoring the configuration forces a solid outline 2 wide.
            var line = new SimpleLineSymbol(
                    region.IgnoreUserConfiguration || RenderGeographicRegionConfiguration.RenderEdges ? SimpleLineSymbolStyle.Solid : SimpleLineSymbolStyle.Null,
                    System.Drawing.Color.FromArgb(255, region.Color),
                    region.IgnoreUserConfiguration ? 2 : PrisatraLibraryConfiguration.Instance.Regions.LineThickness);

            var fillSymbol = new SimpleFillSymbol(
                region.IgnoreUserConfiguration || RenderGeographicRegionConfiguration.FillRegions ? SimpleFillSymbolStyle.Solid : SimpleFillSymbolStyle.Null,
                region.Color, line);

            polyGraphic.Geometry = polygon;
            polyGraphic.Symbol = fillSymbol;

            // When names are turned off, the label gets an empty text symbol instead of being
            // removed, which keeps the fixed three-part layout intact.
            text.Geometry = ArcGisHelper.GetLabelPoint(polygon);
            text.Symbol = new TextSymbol(region.IgnoreUserConfiguration || RenderGeographicRegionConfiguration.RenderNames ? region.Name : "", System.Drawing.Color.FromArgb(255, region.Color), 20, HorizontalAlignment.Left, VerticalAlignment.Middle)
            { FontWeight = FontWeight.Normal };

            sw.Stop();
        }

        /// <summary>
        /// Each network gets its own lock object from roadNetworkRenderLocks. Two renders of the
        /// same network therefore never interleave, while different networks can still render at
        /// the same time.
        /// </summary>
        private void UpdateOverlay(RoadNetwork roadNetwork, GraphicsOverlay overlay, bool forceUpdate)
        {
            lock (roadNetworkRenderLocks.GetOrAdd(roadNetwork, _ => new object()))
            {
                RenderRoadNetwork(roadNetwork, overlay, forceUpdate);
            }
        }
        private void RenderRoadNetwork(RoadNetwork roadNetwork, GraphicsOverlay overlay, bool forceUpdate)
        {
            // The cache for one network maps each arc, node or intersection to a list of graphic
            // slots that are reused between renders.
            if (!RoadNetworkGraphics.TryGetValue(roadNetwork, out ConcurrentDictionary<LayerObject, List<Graphic>> roadNetworkGraphics))
            {
                /* Exceptional:
                 * Creates a new ConcurrentDictionary for storing the Graphics of the given roadNetwork
                 * This updates a lot of internal parts of the operation and is therefore not atomic
                 * It can therefore happen that multithreaded access causes problems while rendering */
                roadNetworkGraphics = new ConcurrentDictionary<LayerObject, List<Graphic>>();
                RoadNetworkGraphics.TryAdd(roadNetwork, roadNetworkGraphics);
            }
            List<Graphic> graphicsToDraw = new List<Graphic>();
            Stopwatch sw = Stopwatch.StartNew();

            int invertedZoomLevel = MapView.GetScaleAsInvertedGoogleMapsZoom();
            var visibleArea = ArcGisHelper.Project(MapView.VisibleArea, SpatialReferences.Wgs84).Extent;

            ConcurrentBag<Graphic> graphicsToAdd = new ConcurrentBag<Graphic>();

            //reset Stuff
            drawnArcs = new ConcurrentDictionary<Arc, Arc>();

            // Arcs that still have cached graphics but are no longer part of the network; their
            // graphics are taken off the overlay at the end.
            var graphicsToRemove = roadNetworkGraphics.Where((kvp) => kvp.Key is Arc a && !roadNetwork.Contains(a)).Select(kvp => kvp.Key).ToList();

            HashSet<Intersection> currentIntersections = roadNetwork.GetIntersections().ToHashSet();

            IReadOnlyCollection<Intersection> dirtyIntersections = roadNetwork.Where((a) => a.HasDirtyComponents).GetIntersections();


            // Cached intersection entries whose intersection is not in the network's current set
            // are queued for removal in the same way.
            var intersectionGraphicsToTryRemove = roadNetworkGraphics.Where((kvp) => kvp.Key is Intersection i && (!currentIntersections.Contains(i) || (!currentIntersections.Contains(i) && dirtyIntersections.Contains(i)))).Select(kvp => kvp.Key).ToList();


            var removeList = graphicsToRemove.Union(intersectionGraphicsToTryRemove).ToList();

            // Only arcs whose extent is in the visible area, that are valid, and that are not too
            // short for the current zoom get rendered.
            var visibleArcs = roadNetwork.Where(arc =>
            {
                return ArcGisHelper.IsInView(visibleArea, arc.Extent, false);
            })
            .Where(arc => arc.IsValid() &&
                          !ToSmallToRender(invertedZoomLevel, arc.GetLength()));

            // With forceUpdate, every arc that already has cached graphics is also rendered, even
            // if it is off-screen or too small, so its graphics are refreshed.
            if (forceUpdate)
                visibleArcs = visibleArcs.Union(roadNetworkGraphics.Where(kvp => kvp.Key is Arc).Select(kvp => kvp.Key)).Distinct().Cast<Arc>();

            // The inverted zoom level serves as the density passed to FilterByDensity, and levels
            // of 3 or below become 0.
            int density = invertedZoomLevel;
            if (density <= 3) density = 0;

            // Symbols are built once per render and shared by all arcs in the parallel loop.
            var nodeWithoutCommentSymbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, System.Drawing.Color.Black, PrisatraLibraryConfiguration.Instance.RoadNetworks.WaypointRendering.Size);
            var nodeWithCommentSymbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Diamond, System.Drawing.Color.Orange, 20);


            var intersectionSymbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, PrisatraLibraryConfiguration.Instance.Intersections.IntersectionPointColor, PrisatraLibraryConfiguration.Instance.Intersections.IntersectionPointSize);


            // The copy gives every parallel iteration the same configuration snapshot for this
            // render.
            RoadNetworkConfiguration configuration = PrisatraLibraryConfiguration.Instance.RoadNetworks.Copy();

            // Each arc is handled in parallel. New graphics go into a ConcurrentBag, and the
            // overlay itself is not touched until the loop ends.
            Parallel.ForEach(visibleArcs.ToList(), arc =>
            {
                // A dirty arc forces its reused graphics to be re-rendered. Otherwise reused
                // graphics are re-rendered only when forceUpdate is set.
                bool updateGraphics = arc.HasDirtyComponents;

                // Counts the slots of this arc's list used in this pass: slot 0 is the arc line
                // and later slots are node markers.
                int graphicsCount = 0;

                if (!roadNetworkGraphics.TryGetValue(arc, out List<Graphic> arcGraphics))
                {
                    /* Exceptional:
                     * Creates a new List for storing the Graphics of the given arc
                     * This updates none of the internal parts of the operation and is therefore atomic
                     * It should no case problems when multithreaded */
                    arcGraphics = new List<Graphic>();
                    roadNetworkGraphics.TryAdd(arc, arcGraphics);
                }
                else
                {
                    // Graphics that no longer belong to any overlay are dropped so they are not
                    // handed out again as reusable slots.
                    arcGraphics.RemoveAll(g => g.GraphicsOverlay == null);
                }

                (Graphic Graphic, bool IsNew) arcGraphic = GetGraphic(arcGraphics, graphicsCount++, true);

                // A new graphic is not in the overlay yet, so it is queued to be added after the
                // loop.
                if (arcGraphic.IsNew)
                {
                    graphicsToAdd.Add(arcGraphic.Graphic);
                }

                // Z-order: endpoints at 0, the arc at 1 and node markers at 2, so markers draw
                // above the line and the line draws above endpoints.
                arcGraphic.Graphic.ZIndex = 1;
                arcGraphic.Graphic.IsVisible = true;


                RenderArc(arc, arcGraphic.Graphic, configuration, forceUpdate || arcGraphic.IsNew || updateGraphics);

                List<Node> nodes = arc.GetAllNodes(true).ToList();

                // Nodes with comments always get a marker, in addition to the nodes the density
                // filter picks. Distinct gives a node in both sets a single marker.
                foreach (var node in nodes.Where(n => n.HasComment).Union(nodes.FilterByDensity(density)).Distinct())
                {
                    (Graphic Graphic, bool IsNew) nodeGraphic = GetGraphic(arcGraphics, graphicsCount++, true);

                    if (nodeGraphic.IsNew)
                    {
                        graphicsToAdd.Add(nodeGraphic.Graphic);
                    }
                    nodeGraphic.Graphic.ZIndex = 2;
                    nodeGraphic.Graphic.IsVisible = true;

                    RenderNode(node, nodeGraphic.Graphic, node.HasComment ? nodeWithCommentSymbol : nodeWithoutCommentSymbol, forceUpdate || nodeGraphic.IsNew || updateGraphics);

                }


                // The begin and end nodes are cached under the node itself in their own list,
                // which uses exactly one slot. They are drawn with the comment symbol or the
                // intersection symbol.
                if (arc.Begin != null)
                {
                    var graphicsForBeginNode = 0;

                    if (!roadNetworkGraphics.TryGetValue(arc.Begin, out List<Graphic> beginNodeGraphic))
                    {
                        beginNodeGraphic = new List<Graphic>();
                        roadNetworkGraphics.TryAdd(arc.Begin, beginNodeGraphic);
                    }

                    (Graphic Graphic, bool IsNew) gr = GetGraphic(beginNodeGraphic, graphicsForBeginNode++, true);

                    if (gr.IsNew)
                    {
                        graphicsToAdd.Add(gr.Graphic);
                    }

                    gr.Graphic.ZIndex = 0;

                    RenderNode(arc.Begin, gr.Graphic, arc.Begin.HasComment ? nodeWithCommentSymbol : intersectionSymbol, forceUpdate || gr.IsNew || updateGraphics);

                    // Every slot after the first is hidden. For example, a list of 3 graphics
                    // keeps only index 0 visible.
                    for (int i = 0; i < beginNodeGraphic.Count; i++)
                    {
                        beginNodeGraphic[i].IsVisible = i < graphicsForBeginNode;
                    }
                }

                if (arc.End != null)
                {

                    var graphicsForEndNode = 0;

                    if (!roadNetworkGraphics.TryGetValue(arc.End, out List<Graphic> endNodeGraphic))
                    {
                        endNodeGraphic = new List<Graphic>();
                        roadNetworkGraphics.TryAdd(arc.End, endNodeGraphic);
                    }

                    (Graphic Graphic, bool IsNew) gr = GetGraphic(endNodeGraphic, graphicsForEndNode++, true);

                    if (gr.IsNew)
                    {
                        graphicsToAdd.Add(gr.Graphic);
                    }

                    gr.Graphic.ZIndex = 0;

                    RenderNode(arc.End, gr.Graphic, arc.End.HasComment ? nodeWithCommentSymbol : intersectionSymbol, forceUpdate || gr.IsNew || updateGraphics);

                    for (int i = 0; i < endNodeGraphic.Count; i++)
                    {
                        endNodeGraphic[i].IsVisible = i < graphicsForEndNode;
                    }
                }
                // Slots not used this pass are hidden but kept for reuse. For example, if the last
                // render used 5 slots (arc plus 4 nodes) and this one uses 2, indices 2 to 4
                // become invisible.
                for (int i = 0; i < arcGraphics.Count; i++)
                {
                    arcGraphics[i].IsVisible = i < graphicsCount;
                }
            });

            sw.Stop();

            try
            {
                // Under lockObject, the removed keys' graphics are collected from the cache, then
                // new graphics are added and stale ones removed in one step.
                lock (lockObject)
                {
                    List<Graphic> removeGraphicList = new List<Graphic>();
                    foreach (var removeGraphic in removeList)
                    {
                        if (roadNetworkGraphics.TryRemove(removeGraphic, out List<Graphic> values))
                        {
                            removeGraphicList.AddRange(values);
                        }
                    }
                    overlay.Graphics.AddRange(graphicsToAdd);
                    overlay.Graphics.RemoveRange(removeGraphicList);
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Each intersection gets one graphic cached in IntersectionGraphics. Only intersections in
        /// view are rendered, unless forceUpdate includes them all.
        /// </summary>
        private void UpdateOverlay(IntersectionCollection intersectionContainer, GraphicsOverlay overlay, bool forceUpdate)
        {
            Stopwatch sw = Stopwatch.StartNew();

            int invertedZoomLevel = MapView.GetScaleAsInvertedGoogleMapsZoom();
            Envelope visibleArea = ArcGisHelper.Project(MapView.VisibleArea, SpatialReferences.Wgs84).Extent;

            ConcurrentBag<Graphic> toAdd = new ConcurrentBag<Graphic>();


            var intersectionsToRender = intersectionContainer.Intersections.Where(i => forceUpdate || ArcGisHelper.IsInView(visibleArea, i.Location.Extent, true)).ToList();

            var intersectionSymbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, PrisatraLibraryConfiguration.Instance.Intersections.IntersectionPointColor, PrisatraLibraryConfiguration.Instance.Intersections.IntersectionPointSize);

            Parallel.ForEach(intersectionsToRender, intersection =>
            {
                bool added = false;

                if (!IntersectionGraphics.TryGetValue(intersection, out Graphic g))
                {
                    g = new Graphic();
                    IntersectionGraphics.TryAdd(intersection, g);
                    added = true;
                    toAdd.Add(g);
                }

                g.ZIndex = 3;
                // Visibility follows IsActive. An inactive intersection that already has a graphic
                // is hidden and not re-rendered, because the update flag is true only for visible
                // or new graphics.
                g.IsVisible = intersection.IsActive;

                RenderNode(intersection, g, intersectionSymbol, g.IsVisible || added);
            });

            // Graphics created during the parallel loop are added in one step under the shared
            // lock.
            lock (lockObject)
            {
                overlay.Graphics.AddRange(toAdd);
            }

            // BringToFront is called after every update, even when no graphic was added.
            BringToFront(overlay);

            sw.Stop();
        }
    }
}
