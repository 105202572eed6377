/*
 * Draws map overlay graphics for four kinds of location data: collection points, dump locations,
 * notes and tour locations. Each UpdateOverlay overload reuses Graphic objects it created on
 * earlier calls and rewrites their geometry and symbols, creating new graphics only when more
 * slots are needed. The collection point overload keeps a per-point list in
 * CollectionPointGraphics and works in parallel. It gathers new graphics in a concurrent bag and
 * adds them to the overlay in one locked step. The dump and tour overloads keep three fixed slots
 * followed by one graphic per region vertex, and all overloads take lockObject before changing an
 * overlay's collection.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Zalnetec.Library.Logging;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.DumpLocations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using MapPoint = zalnetec.awm.ArcGis.Objects.MapPoint;
using SimpleMarkerSymbolStyle = Esri.ArcGISRuntime.Symbology.SimpleMarkerSymbolStyle;

namespace zalnetec.awm.Maps.Rendering
{
    public partial class EsriRenderingService
    {
        /// <summary>
        /// Adds Graphics for each visible <see cref="CollectionPoint"/> into the Overlay
        /// </summary>
        /// <param name="collectionPointContainer">Container which holds the <see cref="CollectionPoint"/>s to render</param>
        /// <param name="overlay">Overlay into which the graphics are added</param>
        /// <param name="forceUpdate">Forces a rerender of all points</param>
        private void UpdateOverlay(CollectionPointCollection collectionPointContainer, GraphicsOverlay overlay, bool forceUpdate)
        {
            // The stopwatch and zoom value only feed the Debug line written at the end.
            Stopwatch sw = Stopwatch.StartNew();
            var zoom = MapView.GetScaleAsInvertedGoogleMapsZoom();
            // The visible area is projected to WGS84 before each point's location extent is tested
            // against it.
            var visibleArea = MapView.VisibleArea.Project(SpatialReferences.Wgs84).Extent;
            // A ConcurrentBag is used because the Parallel.ForEach bodies add to it from several
            // threads; overlay.Graphics itself is only touched after the loop.
            var graphicsToAdd = new ConcurrentBag<Graphic>();
            // With forceUpdate every point is processed; otherwise only points whose extent is in
            // view, so graphics of off-screen points keep their last state. ToList takes a
            // snapshot before the parallel loop starts.
            Parallel.ForEach(forceUpdate ? collectionPointContainer.CollectionPoints.ToList() : collectionPointContainer.CollectionPoints.Where(cp => visibleArea.IsInView(cp.Location.Extent, true)).ToList(), (CollectionPoint collectionPoint) =>
            {
                // graphicsIndex counts the slots this point uses: slot 0 for the point, then the
                // radius, then one per region vertex, then the region polygon. Example: a radius
                // and a 4-vertex region use slots 0 to 6, leaving graphicsIndex at 7.
                int graphicsIndex = 0;
                // The list is created once per point and kept across calls, so later calls reuse
                // its graphics instead of adding new ones to the overlay.
                if (!CollectionPointGraphics.TryGetValue(collectionPoint, out var graphics))
                {
                    graphics = new List<Graphic>();
                    CollectionPointGraphics.TryAdd(collectionPoint, graphics);
                }
                (Graphic cpGraphic, bool cpCreated) = GetGraphic(graphics, graphicsIndex++);
                if (cpCreated)
                {
                    graphicsToAdd.Add(cpGraphic);
                }
                // The earlier visibility is kept so that a point switching from inactive to active
                // gets a full render. Example: wasActive false and IsActive true makes the last
                // argument below true.
                var wasActive = cpGraphic.IsVisible;
                cpGraphic.IsVisible = collectionPoint.IsActive;
                if (cpGraphic.IsVisible)
                {
                    // Only the type symbol is drawn at the shifted position; the radius and region
                    // below use the unshifted Location.
                    var shiftedPos = ArcGisHelper.MoveGeodetic(collectionPoint.Location, PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, 270);
                    RenderCollectionPointType(collectionPoint, shiftedPos, cpGraphic, forceUpdate || (cpCreated || (wasActive != cpGraphic.IsVisible)));
                    // With a zero or negative radius no slot is claimed here, so an older radius
                    // graphic in this slot is hidden by the loop at the end.
                    if (RenderCollectionPointConfiguration.RenderRadius && collectionPoint.Radius > 0)
                    {
                        Color radiusColor = collectionPoint.Type?.Color ?? Color.Blue;
                        // An alpha of 30 out of 255 keeps the fill translucent while the outline
                        // uses the full color.
                        Color radiusFillColor = Color.FromArgb(30, radiusColor);
                        var radiusGeo = collectionPoint.Location.CreateCircle(2 * collectionPoint.Radius);
                        var radiusOutline = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, radiusColor, 2);
                        var radiusFill = new SimpleFillSymbol(SimpleFillSymbolStyle.Solid, radiusFillColor, radiusOutline);
                        (Graphic radiusGraphic, bool radiusCreated) = GetGraphic(graphics, graphicsIndex++, true);
                        if (radiusCreated)
                        {
                            graphicsToAdd.Add(radiusGraphic);
                        }
                        radiusGraphic.Geometry = radiusGeo;
                        radiusGraphic.Symbol = radiusFill;
                    }
                    // Each region vertex gets its own marker graphic, and the collected vertices
                    // then form one polygon graphic in the next slot.
                    if (RenderCollectionPointConfiguration.RenderRegions && collectionPoint.Region != null)
                    {
                        List<MapPoint> regionPoints = new List<MapPoint>();
                        foreach (var region in collectionPoint.Region)
                        {
                            MapPoint point = new MapPoint(region.Lon, region.Lat);
                            // The region uses collectionPoint.Type.Color and, like the radius
                            // color above, falls back to blue when Type is null.
                            SimpleMarkerSymbol symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.FromArgb(255, collectionPoint.Type?.Color ?? Color.Blue), PrisatraLibraryConfiguration.Instance.Regions.PointSize);
                            (Graphic regionGraphic, bool graphicCreated) = GetGraphic(graphics, graphicsIndex++, true);
                            if (graphicCreated)
                            {
                                graphicsToAdd.Add(regionGraphic);
                            }
                            regionGraphic.Geometry = point;
                            regionGraphic.Symbol = symbol;
                            regionPoints.Add(point);
                        }
                        (Graphic regionLineGraphic, bool regionLineGraphicCreated) = GetGraphic(graphics, graphicsIndex++, true);
                        if (regionLineGraphicCreated)
                        {
                            graphicsToAdd.Add(regionLineGraphic);
                        }
                        SimpleLineSymbol lineSymbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, Color.FromArgb(255, collectionPoint.Type?.Color ?? Color.Blue), PrisatraLibraryConfiguration.Instance.Regions.LineThickness);
                        SimpleFillSymbol fillSymbol = new SimpleFillSymbol(SimpleFillSymbolStyle.Solid, Color.FromArgb(100, collectionPoint.Type?.Color ?? Color.Blue), lineSymbol);
                        regionLineGraphic.Geometry = new ArcGis.Objects.Polygon(regionPoints);
                        regionLineGraphic.Symbol = fillSymbol;
                        // A ZIndex of 100 gives the region polygon a higher drawing order than
                        // graphics left at the default of zero.
                        regionLineGraphic.ZIndex = 100;
                    }
                }
                // Slots beyond this call's graphicsIndex are hidden rather than removed, so the
                // list never shrinks. Example: 8 stored graphics with graphicsIndex 5 leave slots
                // 5 to 7 hidden. All slots are hidden when the point is inactive.
                for (int i = 0; i < graphics.Count; i++)
                {
                    graphics[i].IsVisible = cpGraphic.IsVisible && i < graphicsIndex;
                }
            });
            // lockObject serializes changes to overlay graphic collections with the other
            // overloads.
            lock (lockObject)
            {
                overlay.Graphics.AddRange(graphicsToAdd);
            }
            sw.Stop();
            Debug.WriteLine($"Creating all CPs for Zoom {zoom} took: {sw.Elapsed}");
        }

        /// <summary>
        /// Adds Graphics for the given <see cref="DumpLocation"/> into the Overlay
        /// </summary>
        /// <param name="dumpLocation"><see cref="DumpLocation"/> item which is rendered</param>
        /// <param name="overlay">Overlay into which the graphics are added</param>
        private void UpdateOverlay(DumpLocation dumpLocation, GraphicsOverlay overlay)
        {
            Stopwatch sw = Stopwatch.StartNew();
            var graphics = new List<Graphic>();
            // The expected layout is text, marker and region polygon plus one graphic per region
            // coordinate. Example: a 4-coordinate region needs 7 graphics, and any other count
            // clears and rebuilds the overlay.
            if (overlay.Graphics.Count != ((dumpLocation.Region?.Count ?? 0) + 3))
            {
                if (dumpLocation.Region != null)
                {
                    foreach (var point in dumpLocation.Region.GetCoordinates())
                    {
                        graphics.Add(new Graphic());
                    }
                }
                lock (lockObject)
                {
                    overlay.Graphics.Clear();
                    overlay.Graphics.Add(new Graphic());
                    overlay.Graphics.Add(new Graphic());
                    overlay.Graphics.Add(new Graphic());
                    overlay.Graphics.AddRange(graphics);
                }
            }

            // Slot positions are fixed by the rebuild above: 0 text, 1 location marker, 2 region
            // polygon, then the vertices.
            Graphic mainText = overlay.Graphics[0];
            Graphic mainLocation = overlay.Graphics[1];
            Graphic mainRegion = overlay.Graphics[2];
            graphics = overlay.Graphics.Skip(3).ToList();

            // When RenderRegion is off, vertex markers get size 0 and the line and fill get the
            // Null style. The graphics stay in place, so the slot count still matches on later
            // calls.
            SimpleMarkerSymbol regionSymbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.FromArgb(255, Color.Red), RenderDumpLocationConfiguration.RenderRegion ? PrisatraLibraryConfiguration.Instance.Regions.PointSize : 0);
            int index = 0;
            List<MapPoint> points = new List<MapPoint>();
            if (dumpLocation.Region != null)
            {
                foreach (var point in dumpLocation.Region.GetCoordinates())
                {
                    var p = new MapPoint(point.Lon, point.Lat);
                    var g = graphics[index];
                    g.ZIndex = 0;
                    g.Geometry = p;
                    g.Symbol = regionSymbol;
                    points.Add(p);
                    index++;
                }
            }
            // Without a region the polygon is built from an empty point list.
            var polygon = new ArcGis.Objects.Polygon(points);
            SimpleLineSymbol lineSymbol = new SimpleLineSymbol(RenderDumpLocationConfiguration.RenderRegion ? SimpleLineSymbolStyle.Solid : SimpleLineSymbolStyle.Null, Color.FromArgb(255, Color.Red), PrisatraLibraryConfiguration.Instance.Regions.LineThickness);
            SimpleFillSymbol fillSymbol = new SimpleFillSymbol(RenderDumpLocationConfiguration.RenderRegion ? SimpleFillSymbolStyle.Solid : SimpleFillSymbolStyle.Null, Color.FromArgb(125, Color.Red), lineSymbol);

            mainRegion.ZIndex = 0;
            mainRegion.Geometry = polygon;
            mainRegion.Symbol = fillSymbol;

            mainLocation.ZIndex = 99;
            mainLocation.Geometry = dumpLocation.Location;
            // A marker size of 0 hides the location while keeping its slot when RenderLocation is
            // off.
            mainLocation.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.Black, RenderDumpLocationConfiguration.RenderLocation ? 12 : 0);

            mainText.ZIndex = 100;
            mainText.Geometry = dumpLocation.Location;
            // When RenderName is off the label text is empty instead of the graphic being removed.
            mainText.Symbol = new TextSymbol(RenderDumpLocationConfiguration.RenderName ? dumpLocation.Name : string.Empty, Color.Black, 15, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Right, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Bottom) { FontWeight = Esri.ArcGISRuntime.Symbology.FontWeight.Normal, OffsetX = 12, OffsetY = 10 };
            sw.Stop();
        }

        /// <summary>
        /// Adds Graphics for the given <see cref="Note"/> into the Overlay
        /// </summary>
        /// <param name="note"><see cref="Note"/> item which is rendered</param>
        /// <param name="overlay">Overlay into which the graphics are added</param>
        private void UpdateOverlay(Note note, GraphicsOverlay overlay)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // A note uses a single graphic: the overlay's first one is reused, and a new one is
            // added only when the overlay is empty.
            var markerGraphic = overlay.Graphics.FirstOrDefault();
            if (markerGraphic == null)
            {
                markerGraphic = new Graphic();
                lock (lockObject)
                {
                    overlay.Graphics.Add(markerGraphic);
                }
            }
            markerGraphic.Geometry = note.Location;
            // The symbol is rebuilt on each call, so style changes here apply to already rendered
            // notes.
            markerGraphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.White, 13) { Outline = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, Color.Black, 6) };
            sw.Stop();
        }

        /// <summary>
        /// Adds Graphics for the given <see cref="TourLocation"/> into the Overlay
        /// </summary>
        /// <param name="tourLocation"><see cref="TourLocation"/> item which is rendered</param>
        /// <param name="overlay">Overlay into which the graphics are added</param>
        private void UpdateOverlay(TourLocation tourLocation, GraphicsOverlay overlay)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The empty region is assigned to the tour location itself, so a later call sees a
            // non-null region. With zero coordinates the overlay then needs exactly three
            // graphics.
            if (tourLocation.Region == null)
            {
                tourLocation.Region = new zalnetec.awm.Geographic.Regions.GeographicRegion();
            }
            var graphics = new List<Graphic>();
            // The layout matches the dump location one, but the order here is marker, text, region
            // polygon, then the vertices.
            if (overlay.Graphics.Count != (tourLocation.Region.Count + 3))
            {
                foreach (var point in tourLocation.Region.GetCoordinates())
                {
                    graphics.Add(new Graphic());
                }
                lock (lockObject)
                {
                    overlay.Graphics.Clear();
                    overlay.Graphics.Add(new Graphic());
                    overlay.Graphics.Add(new Graphic());
                    overlay.Graphics.Add(new Graphic());
                    overlay.Graphics.AddRange(graphics);
                }
            }

            var markerGraphic = overlay.Graphics.First();
            // Single cannot fail here because the rebuild above always leaves at least three
            // graphics.
            var textGraphic = overlay.Graphics.Skip(1).Take(1).Single();
            var regionGraphic = overlay.Graphics.Skip(2).Take(1).Single();
            graphics = overlay.Graphics.Skip(3).ToList();

            markerGraphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.Black, 10);
            markerGraphic.Geometry = new zalnetec.awm.ArcGis.Objects.MapPoint(tourLocation.Location);
            markerGraphic.ZIndex = 99;

            textGraphic.Symbol = new TextSymbol(tourLocation.Name, Color.Black, 15, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Right, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Bottom) { FontWeight = Esri.ArcGISRuntime.Symbology.FontWeight.Normal, OffsetX = 12, OffsetY = 10 };
            textGraphic.Geometry = new zalnetec.awm.ArcGis.Objects.MapPoint(tourLocation.Location);
            textGraphic.ZIndex = 100;

            // With an empty region the vertex and polygon graphics are left untouched. After a
            // rebuild the region slot has no geometry.
            if (tourLocation.Region.Count != 0)
            {
                SimpleMarkerSymbol regionSymbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.FromArgb(255, tourLocation.Region.Color), PrisatraLibraryConfiguration.Instance.Regions.PointSize);
                int index = 0;
                List<MapPoint> points = new List<MapPoint>();
                foreach (var point in tourLocation.Region.GetCoordinates())
                {
                    var p = new MapPoint(point.Lon, point.Lat);
                    var g = graphics[index];
                    g.Geometry = p;
                    g.Symbol = regionSymbol;
                    g.ZIndex = 0;
                    points.Add(p);
                    index++;
                }

                var polygon = new zalnetec.awm.ArcGis.Objects.Polygon(points);
                SimpleLineSymbol lineSymbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, Color.FromArgb(255, tourLocation.Region.Color), PrisatraLibraryConfiguration.Instance.Regions.LineThickness);
                // The fill uses Region.Color with its own alpha, while the outline and vertex
                // markers force an alpha of 255.
                SimpleFillSymbol fillSymbol = new SimpleFillSymbol(SimpleFillSymbolStyle.Solid, tourLocation.Region.Color, lineSymbol);
                regionGraphic.Geometry = polygon;
                regionGraphic.Symbol = fillSymbol;
            }
            sw.Stop();
        }
    }
}
