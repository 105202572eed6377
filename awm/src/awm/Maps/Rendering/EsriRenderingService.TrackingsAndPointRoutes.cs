/*
 * Draws trackings and point routes into ArcGIS graphics overlays, and holds the wiring that
 * attaches change handlers to render configurations. On each redraw the code reuses existing
 * Graphic objects slot by slot. It rewrites their geometry and symbol, and hides leftover slots
 * instead of deleting them. Only graphics that GetGraphic reports as new are collected and then
 * added to the overlay in one step under lockObject. Tracking graphics are cached per tracking and
 * per waypoint in TrackingGraphics, while point route graphics are matched by their position in
 * the overlay's own list. Two lazily created LayerObject holders for collection points and
 * intersections close the file.
 */
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Gip;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
    public partial class EsriRenderingService
    {
        /// <summary>
        /// Configuration property names kept in one static set; lookups use the default,
        /// case-sensitive string comparer.
        /// </summary>
        private readonly static HashSet<string> configPropertiesWithoutRedrawing = new HashSet<string>()
        {
            "TruckAttributeWarnings",
            "RoadSize",
            "AnchorNodeDistance",
            "UnlinkedArcsSearchRadius",
            "PointRenderingZoomLevelThreshold",
            "SplitIntersectionSearchRadius",
            "BackwardsPreferredHighlightTrackThickness",
            "IntersectionDistance",
        };

        #region Trackings

        /// <summary>
        /// Redraws one tracking. A hidden overlay is emptied and its cache dropped. Otherwise
        /// cached graphics for removed waypoints are collected, one polyline for the whole tracking
        /// is drawn, and then each segment from waypoint i to i + 1 is drawn. Because the loop
        /// stops at Count - 1, the last waypoint gets no point graphic of its own; with 3 waypoints
        /// only waypoints 0 and 1 are drawn as points.
        /// </summary>
        private void UpdateOverlay(Tracking tracking, GraphicsOverlay overlay)
        {
            var stopwatch = Stopwatch.StartNew();

            var zoomLevel = MapView.GetScaleAsInvertedGoogleMapsZoom();
            var visibleExtent = ArcGisHelper.Project(MapView.VisibleArea, SpatialReferences.Wgs84).Extent;

            // The threshold itself counts as detailed because the comparison is less-or-equal; it
            // gates per-segment arrows and lines, comment labels and speed labels.
            bool detailedRendering = zoomLevel <= PrisatraLibraryConfiguration.Instance.Trackings.DetailedRenderingZoomLevelThreshold;

            // Dropping the cache entry as well as clearing the overlay means the next visible
            // update starts with empty slot lists and creates every graphic anew.
            if (!overlay.IsVisible)
            {
                lock (lockObject)
                    overlay.Graphics.Clear();

                TrackingGraphics.TryRemove(tracking, out _);

                return;
            }

            // The per-tracking cache maps each waypoint (and the whole-tracking copy) to its list
            // of graphic slots.
            if (!TrackingGraphics.TryGetValue(tracking, out var currentTrackingGraphics))
            {
                currentTrackingGraphics = new ConcurrentDictionary<LayerObject, List<Graphic>>();

                TrackingGraphics.TryAdd(tracking, currentTrackingGraphics);
            }

            // Thread-safe bags collecting graphics to add and to remove; both are applied together
            // at the end so the overlay changes once per redraw.
            var graphics = new ConcurrentBag<Graphic>();
            var graphicsToRemove = new ConcurrentBag<Graphic>();

            // Graphics belonging to waypoints no longer in the tracking are collected here and
            // removed from the overlay after the loop, together with the additions, under the
            // lock; their cache entries are dropped.
            currentTrackingGraphics
                .Where(kvp => !tracking.Contains(kvp.Key))
                .ToList()
                .ForEach(kvp =>
                {
                    currentTrackingGraphics.TryRemove(kvp.Key, out _);
                    kvp.Value.ForEach(g => graphicsToRemove.Add(g));
                });

            // Transparent marks a tracking without its own colour, which then falls back to the
            // configured line colour.
            var color = tracking.Color;
            if (color == Color.Transparent)
                color = PrisatraLibraryConfiguration.Instance.Trackings.LineColor;

            var lineSymbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, color, PrisatraLibraryConfiguration.Instance.Trackings.LineThickness);

            // Arrows appear only in detailed mode; the marker sits at the end of each line, so
            // every segment drawn with this symbol shows its direction.
            if (detailedRendering && PrisatraLibraryConfiguration.Instance.Trackings.RenderArrows)
            {
                lineSymbol.MarkerStyle = SimpleLineSymbolMarkerStyle.Arrow;
                lineSymbol.MarkerPlacement = SimpleLineSymbolMarkerPlacement.End;
            }

            // The whole tracking is also drawn as a single polyline under a waypoint copy key; it
            // gets slot 0 of its own list, and the entry of the previous redraw is dropped above.
            var lastWaypoint = Tracking.CreateWaypointCopy(tracking);

            if (!currentTrackingGraphics.TryGetValue(lastWaypoint, out var currentLastWaypointGraphics))
            {
                currentLastWaypointGraphics = new List<Graphic>();

                currentTrackingGraphics.TryAdd(lastWaypoint, currentLastWaypointGraphics);
            }
            else
            {
                // Graphics that no longer belong to any overlay, for example after the overlay was
                // cleared, are dropped so slot 0 is created again and re-added instead of updating
                // a detached graphic.
                currentLastWaypointGraphics.RemoveAll(g => g.GraphicsOverlay == null);
            }

            // Slot 0 of the whole-tracking list; a new graphic is queued for adding, a reused one
            // is only updated in place.
            var (lastLineGraphic, lastLineNewGraphic) = GetGraphic(currentLastWaypointGraphics, 0, true);
            if (lastLineNewGraphic) graphics.Add(lastLineGraphic);

            lastLineGraphic.Geometry = new zalnetec.awm.ArcGis.Objects.Polyline(lastWaypoint.Select(p => p.Location));
            lastLineGraphic.Symbol = lineSymbol;
            lastLineGraphic.ZIndex = 0;

            // detailed rendering
            for (int i = 0; i < tracking.Count - 1; i++)
            {
                var point1 = tracking[i];
                var point2 = tracking[i + 1];

                // Counts the slots used by this waypoint in this pass. Slots are taken in the
                // fixed order point, line, comment, speed, meta, so when a flag changes the same
                // Graphic can take a different role; that is why geometry and symbol are always
                // rewritten.
                int graphicsCount = 0;

                if (!currentTrackingGraphics.TryGetValue(point1, out var currentPointTrackingGraphics))
                {
                    currentPointTrackingGraphics = new List<Graphic>();

                    currentTrackingGraphics.TryAdd(point1, currentPointTrackingGraphics);
                }
                else
                {
                    currentPointTrackingGraphics.RemoveAll(g => g.GraphicsOverlay == null);
                }

                var (pointGraphic, newPointGraphic) = GetGraphic(currentPointTrackingGraphics, graphicsCount++, true);

                if (newPointGraphic) graphics.Add(pointGraphic);

                // The waypoint symbol is set for every waypoint visited here, whether or not its
                // segment is in view.
                RenderTrackingWaypoint(point1, pointGraphic);

                // A point counts as commented when it has text or is of type KOMMENTAR, so a
                // KOMMENTAR point with empty text still takes a comment slot.
                bool hasComment = !string.IsNullOrEmpty(point1.Comment) || point1.Type == PointBaseType.KOMMENTAR;
                bool hasSpeed = point1.Speed > 0;
                bool hasMetaData = point1.MetaTag != MetaTag.UNKNOWN;
                bool hasAnyIcon = hasComment || hasSpeed || hasMetaData;

                var line = Tracking.CreateWaypointCopy(new List<TrackingWaypoint>() { point1, point2 });

                // Segments are skipped when they have no icon and zero length, or when their
                // extent lies outside the visible area. Example: two waypoints at the same spot
                // with speed 0, no comment and tag UNKNOWN use only slot 0 (the point).
                if ((hasAnyIcon || line.Distance(DistanceUnit.Meters, false) != 0) && ArcGisHelper.IsInView(visibleExtent, line.Extent, true))
                {

                    // Labels stack downwards: each one adds scale * 2 = 20 before use, so comment,
                    // speed and meta land at offsets 30, 50 and 70; a missing label shifts the
                    // later ones up by 20.
                    int yOffSet = 10;
                    int scale = 10;

                    if (detailedRendering)
                    {

                        // draw arrows/lines
                        if (PrisatraLibraryConfiguration.Instance.Trackings.RenderArrows)
                        {
                            // A separate two-point line per segment carries its own arrow marker,
                            // apart from the whole-tracking polyline.
                            var (lineGraphic, newLineGraphic) = GetGraphic(currentPointTrackingGraphics, graphicsCount++, true);
                            if (newLineGraphic) graphics.Add(lineGraphic);

                            lineGraphic.Geometry = new zalnetec.awm.ArcGis.Objects.Polyline(new List<zalnetec.awm.ArcGis.Objects.MapPoint>() { point1.Location, point2.Location });
                            lineGraphic.Symbol = lineSymbol;
                            lineGraphic.ZIndex = 0;
                        }


                        // add comment
                        if (RenderTrackingConfiguration.RenderComments && hasComment)
                        {
                            var (commentGraphic, newCommentGraphic) = GetGraphic(currentPointTrackingGraphics, graphicsCount++, true);
                            if (newCommentGraphic) graphics.Add(commentGraphic);

                            commentGraphic.Geometry = point1.Location;
                            commentGraphic.Symbol = new TextSymbol(point1.Comment, Color.Black, 12, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Center, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Middle)
                            {
                                BackgroundColor = Color.White,
                                OffsetX = scale,
                                OffsetY = yOffSet = yOffSet + scale * 2,
                            };
                            // ZIndex 100 keeps labels above the lines drawn at 0.
                            commentGraphic.ZIndex = 100;
                        }

                        // add speed data
                        if (RenderTrackingConfiguration.RenderSpeeds && hasSpeed)
                        {
                            var (speedGraphic, newSpeedGraphic) = GetGraphic(currentPointTrackingGraphics, graphicsCount++, true);
                            if (newSpeedGraphic) graphics.Add(speedGraphic);

                            speedGraphic.Geometry = point1.Location;
                            // The label shows the speed as formatted by ToInvariantString with
                            // argument 2, followed by " km/h".
                            speedGraphic.Symbol = new TextSymbol(point1.Speed.ToInvariantString(2) + " km/h", Color.Black, 12, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Center, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Middle)
                            {
                                BackgroundColor = Color.Transparent,
                                OffsetX = scale,
                                OffsetY = yOffSet = yOffSet + scale * 2,
                            };
                            speedGraphic.ZIndex = 100;
                        }
                    }

                    // add meta data
                    if (RenderTrackingConfiguration.RenderMetaData && hasMetaData)
                    {
                        string metaText = null;
                        // Only the three count tags produce text; any other tag leaves metaText
                        // null and uses no slot.
                        switch (point1.MetaTag)
                        {
                            case MetaTag.BAG_COUNT:
                                metaText = point1.MetaValue.ToStringIfNotNull() + "x Säcke";
                                break;
                            case MetaTag.TWO_WHEEL_COUNT:
                                metaText = point1.MetaValue.ToStringIfNotNull() + "x 2-Rad";
                                break;
                            case MetaTag.FOUR_WHEEL_COUNT:
                                metaText = point1.MetaValue.ToStringIfNotNull() + "x 4-Rad";
                                break;
                        }

                        if (!string.IsNullOrEmpty(metaText))
                        {
                            var (metaGraphic, newMetaGraphic) = GetGraphic(currentPointTrackingGraphics, graphicsCount++, true);
                            if (newMetaGraphic) graphics.Add(metaGraphic);

                            metaGraphic.Geometry = point1.Location;
                            metaGraphic.Symbol = new TextSymbol(metaText, Color.Black, 12, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Center, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Middle)
                            {
                                BackgroundColor = Color.White,
                                OffsetX = scale,
                                OffsetY = yOffSet = yOffSet + scale * 2,
                            };
                            metaGraphic.ZIndex = 100;
                        }
                    }
                }

                // hide unused graphics of this waypoint
                for (int j = 0; j < currentPointTrackingGraphics.Count; j++)
                {
                    currentPointTrackingGraphics[j].IsVisible = j < graphicsCount;
                }
            }

            // Additions and removals are applied in one locked step; any exception from the
            // overlay is caught and the method simply returns.
            try
            {
                // all graphics
                lock (lockObject)
                {
                    overlay.Graphics.AddRange(graphics);
                    overlay.Graphics.RemoveRange(graphicsToRemove);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Trackings

        #region PointRoutes
        /// <summary>
        /// Redraws one point route by reusing the overlay's graphics by position: the segment lines
        /// and collection-point links come first, then point symbols, turn arrows and comments in
        /// detailed mode. The route must hold at least one point, since its last point is read at
        /// index Count - 1.
        /// </summary>
        private void UpdateOverlay(PointRoute route, GraphicsOverlay overlay)
        {
            var watch = Stopwatch.StartNew();

            var zoomLevel = MapView.GetScaleAsInvertedGoogleMapsZoom();
            // Every density-th drawn segment gets an arrow. With density 3, segments 0, 3 and 6
            // use the arrow symbol and the rest use the plain line.
            var density = GetDensityLevelForLineObjects(zoomLevel);

            // A snapshot of the current overlay graphics; GetGraphic hands out these by index, and
            // anything beyond it is new and is collected in graphics.
            var graphicsInOverlay = overlay.Graphics.ToList();

            var graphics = new List<Graphic>();
            var graphicsCount = 0;

            bool detailedRendering = zoomLevel <= PrisatraLibraryConfiguration.Instance.PointRoutes.DetailedRenderingZoomLevelThreshold;

            var renderArrows = PrisatraLibraryConfiguration.Instance.PointRoutes.RenderArrows;

            var lineThickness = PrisatraLibraryConfiguration.Instance.PointRoutes.LineThickness;

            var color = route.Color;
            if (color == Color.Transparent)
                color = PrisatraLibraryConfiguration.Instance.PointRoutes.LineColor;

            var lineSymbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, color, lineThickness);
            var arrowSymbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, color, lineThickness) { MarkerPlacement = SimpleLineSymbolMarkerPlacement.End, MarkerStyle = SimpleLineSymbolMarkerStyle.Arrow };

            var lineDrawCount = 0;

            var pointsWithSymbol = new List<PointRoutePoint>();

            // we need to check the entire path for "collection points"
            for (var i = 0; i < route.Count - 1; i++)
            {
                var (currentGraphic, isNewGraphic) = GetGraphic(graphicsInOverlay, graphicsCount++, true);
                if (isNewGraphic) graphics.Add(currentGraphic);

                currentGraphic.Geometry = new zalnetec.awm.ArcGis.Objects.Polyline(new List<zalnetec.awm.ArcGis.Objects.MapPoint>() { route[i].Location, route[i + 1].Location });
                // The counter only advances while both detailed mode and arrows are on, because &&
                // skips the modulo test otherwise.
                currentGraphic.Symbol = (detailedRendering & renderArrows) && lineDrawCount++ % density == 0 ? arrowSymbol : lineSymbol;
                currentGraphic.ZIndex = 0;

                // Commented points use the KOMMENTAR configuration. A point needs a symbol when
                // that configuration has a positive size, or when it is a turn and turns are
                // rendered.
                var config = !string.IsNullOrEmpty(route[i].Comment) || route[i].Type == PointBaseType.KOMMENTAR
                    ? PrisatraLibraryConfiguration.Instance.PointRoutes[PointBaseType.KOMMENTAR]
                    : PrisatraLibraryConfiguration.Instance.PointRoutes[route[i].Type];
                if ((config != null && config.Size > 0) || (RenderPointRouteConfiguration.RenderTurns && PointBaseTypes.Turns.Contains(route[i].Type)))
                    pointsWithSymbol.Add(route[i]);

                if (RenderPointRouteConfiguration.RenderLinks && route[i].CollectionPoints != null)
                {
                    foreach (var cp in route[i].CollectionPoints)
                    {
                        // Each collection point icon is moved geodetically by the configured
                        // render shift, with 270 as the direction argument, so it does not sit on
                        // top of the route point.
                        var moved = ArcGisHelper.MoveGeodetic(cp.Location, PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, 270);

                        var (cpGraphic, cpIsNew) = GetGraphic(graphicsInOverlay, graphicsCount++, true);
                        if (cpIsNew) graphics.Add(cpGraphic);

                        RenderCollectionPointType(cp, moved, cpGraphic, true);

                        // A black 2-pixel line at ZIndex 10 links the moved icon back to its route
                        // point.
                        var (cpLineGraphic, cpLineIsNew) = GetGraphic(graphicsInOverlay, graphicsCount++, true);
                        if (cpLineIsNew) graphics.Add(cpLineGraphic);

                        cpLineGraphic.Symbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, Color.Black, 2);
                        cpLineGraphic.Geometry = new zalnetec.awm.ArcGis.Objects.Polyline(new global::zalnetec.awm.ArcGis.Objects.MapPoint[] { moved, route[i].Location });
                        cpLineGraphic.ZIndex = 10;
                    }
                }
            }

            // The loop above stops before the last point, so it is checked here separately, and
            // only by symbol size: turn handling does not apply to it.
            var last = route[route.Count - 1];
            var lastConfig = !string.IsNullOrEmpty(last.Comment) || last.Type == PointBaseType.KOMMENTAR
                ? PrisatraLibraryConfiguration.Instance.PointRoutes[PointBaseType.KOMMENTAR]
                : PrisatraLibraryConfiguration.Instance.PointRoutes[last.Type];
            if ((lastConfig != null && lastConfig.Size > 0))
                pointsWithSymbol.Add(last);

            // Point symbols, turn arrows and comments are drawn only in detailed mode; otherwise
            // their old slots fall past graphicsCount and are hidden below.
            if (detailedRendering)
            {
                for (var i = 0; i < pointsWithSymbol.Count; i++)
                {
                    // draw point symbol
                    var (pointGraphic, pointIsNew) = GetGraphic(graphicsInOverlay, graphicsCount++, true);
                    if (pointIsNew) graphics.Add(pointGraphic);

                    RenderPointRoutePoint(pointsWithSymbol[i], pointGraphic);

                    // draw turns
                    if (RenderPointRouteConfiguration.RenderTurns)
                    {
                        var arrowOrientation = string.Empty;
                        // Only left turn, right turn and U-turn get an arrow glyph; other types
                        // leave the string empty and use no slot.
                        switch (pointsWithSymbol[i].Type)
                        {
                            case PointBaseType.LINKSABBIEGEN: arrowOrientation = "↰"; break;
                            case PointBaseType.RECHTSABBIEGEN: arrowOrientation = "↱"; break;
                            case PointBaseType.WENDEN: arrowOrientation = "↶"; break;
                        }

                        if (!string.IsNullOrEmpty(arrowOrientation))
                        {
                            var (arrowPointGraphic, arrowPointIsNew) = GetGraphic(graphicsInOverlay, graphicsCount++, true);
                            if (arrowPointIsNew) graphics.Add(arrowPointGraphic);

                            // The arrow is rotated by the angle from the previous route point; the
                            // first point of the route has no predecessor and gets angle 0.
                            var previousIndex = route.IndexOf(pointsWithSymbol[i]) - 1;

                            arrowPointGraphic.Geometry = pointsWithSymbol[i].Location;
                            arrowPointGraphic.Symbol = new TextSymbol(arrowOrientation, Color.Blue, 12, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Center, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Middle)
                            {
                                BackgroundColor = Color.White,
                                Angle = previousIndex < 0 ? 0 : ArcGisHelper.GetAngle(route[previousIndex].Location, pointsWithSymbol[i].Location),
                                AngleAlignment = SymbolAngleAlignment.Screen,
                                OffsetX = -6,
                                FontWeight = Esri.ArcGISRuntime.Symbology.FontWeight.Normal,
                            };
                            arrowPointGraphic.ZIndex = 100;
                        }
                    }

                    // draw comments
                    var hasComment = !string.IsNullOrEmpty(pointsWithSymbol[i].Comment) || pointsWithSymbol[i].Type == PointBaseType.KOMMENTAR;
                    if (RenderPointRouteConfiguration.RenderDriverNotifications && hasComment)
                    {
                        var (commentGraphic, commentIsNew) = GetGraphic(graphicsInOverlay, graphicsCount++, true);
                        if (commentIsNew) graphics.Add(commentGraphic);

                        commentGraphic.Geometry = pointsWithSymbol[i].Location;
                        commentGraphic.Symbol = new TextSymbol(pointsWithSymbol[i].Comment, Color.Black, 12, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Center, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Middle)
                        {
                            BackgroundColor = Color.White,
                            OffsetX = 10,
                            OffsetY = 10,
                        };
                        // ZIndex 101 puts comments above the turn arrows at 100.
                        commentGraphic.ZIndex = 101;
                    }
                }
            }

            // hide unused graphics
            for (var i = 0; i < overlay.Graphics.Count; i++)
            {
                overlay.Graphics[i].IsVisible = i < graphicsCount;
            }

            try
            {
                // all graphics
                lock (lockObject)
                    overlay.Graphics.AddRange(graphics);
            }
            catch (Exception)
            {
            }

            watch.Stop();
        }
        #endregion PointRoutes

        #region ArcRoutes
        /// <summary>
        /// Attaches the arc route handler to PropertyChanged; calling this twice for one
        /// configuration attaches the handler twice.
        /// </summary>
        private void SubscribeArcRouteConfiguration(PointBaseRenderConfiguration configuration)
        {
            configuration.PropertyChanged += HandleArcRouteConfigChanged;
        }
        #endregion ArcRoutes

        #region Point Routes 

        /// <summary>
        /// Attaches the point route handler to the configuration's PropertyChanged event.
        /// </summary>
        private void SubscribePointRouteConfiguration(PointBaseRenderConfiguration configuration)
        {
            configuration.PropertyChanged += HandlePointRouteConfigChanged;
        }
        #endregion Point Routes


        #region Trackings
        /// <summary>
        /// Attaches the tracking handler to the configuration's PropertyChanged event.
        /// </summary>
        private void SubscribeTrackingConfiguration(PointBaseRenderConfiguration configuration)
        {
            configuration.PropertyChanged += HandleTrackingConfigChanged;
        }
        #endregion Trackings

        #region Vehicle Fleet
        /// <summary>
        /// Attaches the vehicle fleet handler to the configuration's PropertyChanged event.
        /// </summary>
        private void SubscribeVehicleFleetConfiguration(PointBaseRenderConfiguration configuration)
        {
            configuration.PropertyChanged += HandleVehicleFleetConfigChanged;
        }
        #endregion Vehicle Fleet


        #region Attention-Start

        /// <summary>
        /// A single shared LayerObject holding a set of collection points; it is active when
        /// created, and its private constructor leaves GetInstance as the only way to obtain it.
        /// </summary>
        private sealed class CollectionPointCollection : LayerObject
        {
            private static CollectionPointCollection instance;

            private CollectionPointCollection()
            {
                CollectionPoints = new HashSet<CollectionPoint>();

                IsActive = true;
            }

            public static CollectionPointCollection GetInstance()
            {
                // The first call creates and stores the instance, and later calls return that same
                // object.
                return instance ?? (instance = new CollectionPointCollection());
            }

            public HashSet<CollectionPoint> CollectionPoints { get; }
        }

        /// <summary>
        /// A single shared LayerObject holding a set of intersections, created active on first
        /// request through GetInstance.
        /// </summary>
        private sealed class IntersectionCollection : LayerObject
        {
            private static IntersectionCollection instance;

            private IntersectionCollection()
            {
                Intersections = new HashSet<Intersection>();
                IsActive = true;
            }

            public static IntersectionCollection GetInstance()
            {
                return instance ?? (instance = new IntersectionCollection());
            }

            public HashSet<Intersection> Intersections { get; }
        }

        #endregion
    }

}
