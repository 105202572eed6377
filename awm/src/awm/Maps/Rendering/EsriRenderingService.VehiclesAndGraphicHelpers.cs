/*
 * Turns tracking waypoints, point-route points, highlighted GIS objects and vehicles into ArcGIS
 * graphics, with colors, sizes and flags read from PrisatraLibraryConfiguration.Instance. Vehicle
 * rendering reuses the overlay's existing graphics by position through GetGraphic, creates new
 * ones only when the overlay has too few, then hides the unused ones and appends the new ones
 * under lockObject. Zoom-dependent helpers turn the inverted zoom level into a thinning factor for
 * arrow markers. Overlay reordering is posted to the dispatcher rather than done inline.
 */
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using zalnetec.awm.Configuration;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using zalnetec.awm.ArcGis;

namespace zalnetec.awm.Maps.Rendering
{
    public partial class EsriRenderingService
    {
        /// <summary>
        /// Finds the marker color and size for the waypoint's type. A waypoint that has a comment,
        /// or whose type is KOMMENTAR, takes the KOMMENTAR style instead. Each FirstOrDefault scans
        /// the configuration list again, and a type with no entry yields null for both values.
        /// </summary>
        private void RenderTrackingWaypoint(TrackingWaypoint point, Graphic graphic)
        {
            var color = PrisatraLibraryConfiguration.Instance.Trackings.PointBaseTypeConfigurations.FirstOrDefault(x => x.Type == point.Type)?.Color;
            var size = PrisatraLibraryConfiguration.Instance.Trackings.PointBaseTypeConfigurations.FirstOrDefault(x => x.Type == point.Type)?.Size;

            if (!string.IsNullOrEmpty(point.Comment) || point.Type == PointBaseType.KOMMENTAR)
            {
                color = PrisatraLibraryConfiguration.Instance.Trackings.PointBaseTypeConfigurations.FirstOrDefault(x => x.Type == PointBaseType.KOMMENTAR)?.Color;
                size = PrisatraLibraryConfiguration.Instance.Trackings.PointBaseTypeConfigurations.FirstOrDefault(x => x.Type == PointBaseType.KOMMENTAR)?.Size;
            }

            // When the chosen type has no configuration, the graphic keeps whatever symbol,
            // geometry and z-index it already had.
            if (color.HasValue && size.HasValue)
            {
                graphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, color.Value, size.Value);
                graphic.Geometry = point.Location;
                graphic.ZIndex = 1;
            }
        }
        /// <summary>
        /// Works like RenderTrackingWaypoint but reads the PointRoutes configuration, and only a
        /// non-empty comment switches to the KOMMENTAR style. A point whose own type is KOMMENTAR
        /// reaches that style through the first lookup.
        /// </summary>
        private void RenderPointRoutePoint(PointRoutePoint point, Graphic graphic)
        {
            var color = PrisatraLibraryConfiguration.Instance.PointRoutes.PointBaseTypeConfigurations.FirstOrDefault(x => x.Type == point.Type)?.Color;
            var size = PrisatraLibraryConfiguration.Instance.PointRoutes.PointBaseTypeConfigurations.FirstOrDefault(x => x.Type == point.Type)?.Size;

            if (!string.IsNullOrEmpty(point.Comment))
            {
                color = PrisatraLibraryConfiguration.Instance.PointRoutes.PointBaseTypeConfigurations.FirstOrDefault(x => x.Type == PointBaseType.KOMMENTAR)?.Color;
                size = PrisatraLibraryConfiguration.Instance.PointRoutes.PointBaseTypeConfigurations.FirstOrDefault(x => x.Type == PointBaseType.KOMMENTAR)?.Size;
            }

            if (color.HasValue && size.HasValue)
            {
                graphic.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, color.Value, size.Value);
                graphic.Geometry = point.Location;
                graphic.ZIndex = 1;
            }
        }


        /// <summary>
        /// Thresholds are tested from the highest inverted zoom down, and the first one that
        /// matches decides. Example: level 13 with length 250 fails the first test (13 &lt; 14) and
        /// passes the second (250 &lt; 300), so the result is true. At level 14, a length of 550
        /// passes none of the tests and gives false. Below level 4 the result is always false.
        /// </summary>
        private bool ToSmallToRender(int invertedZoomLevel, double length)
        {
            if (invertedZoomLevel >= 14 && length < 500)
                return true;
            if (invertedZoomLevel >= 12 && length < 300)
                return true;
            if (invertedZoomLevel >= 10 && length < 180)
                return true;
            if (invertedZoomLevel >= 8 && length < 120)
                return true;
            if (invertedZoomLevel >= 6 && length < 80)
                return true;
            if (invertedZoomLevel >= 4 && length < 20)
                return true;

            return false;
        }
        /// <summary>
        /// Maps the inverted zoom level to a step count: 1 below 4, 4 for levels 4–5, 8 for levels
        /// 6–7 and 16 from 8 upward. UpdateOverlay puts an arrow on every densityLevel-th history
        /// segment, so arrows thin out as the map zooms out.
        /// </summary>
        private int GetDensityLevelForLineObjects(int invertedZoomLevel)
        {
            var densityLevel = 1;

            if (invertedZoomLevel >= 8)
                densityLevel = 16;
            else if (invertedZoomLevel >= 6)
                densityLevel = 8;
            else if (invertedZoomLevel >= 4)
                densityLevel = 4;

            return densityLevel;
        }
        /// <summary>
        /// Returns the graphic at graphicIndex if the list already has one there. Otherwise it
        /// creates a graphic and appends it to the list, which places it at index Count, so callers
        /// must step the index one by one. The added flag tells the caller to also put the new
        /// graphic into the real overlay, because UpdateOverlay passes a copied list. If graphics
        /// is null, the new graphic goes only into a throwaway local list.
        /// </summary>
        private (Graphic graphic, bool added) GetGraphic(IList<Graphic> graphics, int graphicIndex, bool isVisible = true)
        {
            Graphic graphic;
            var added = false;

            if (graphics == null)
                graphics = new List<Graphic>();

            if (graphicIndex < graphics.Count)
            {
                graphic = graphics[graphicIndex];
            }
            else
            {
                added = true;
                graphic = new Graphic();
                graphics.Add(graphic);
            }

            graphic.IsVisible = isVisible;

            return (graphic, added);
        }

        /// <summary>
        /// Draws the line at alpha 200 of the given color, with an optional arrow at its end, and
        /// turns each coordinate into a MapPoint in Lon, Lat order. The z-index is the text from
        /// color.ToHex() parsed as a hexadecimal integer, so lines of the same color share a draw
        /// level. If that text does not parse, the z-index is 0.
        /// </summary>
        private void UpdateHighlightedOverlay(Gis.LineObject lineObject, Graphic graphic, System.Drawing.Color color, double thickness, bool renderArrows)
        {
            var symbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, System.Drawing.Color.FromArgb(200, color), thickness)
            {
                MarkerStyle = renderArrows ? SimpleLineSymbolMarkerStyle.Arrow : SimpleLineSymbolMarkerStyle.None,
                MarkerPlacement = SimpleLineSymbolMarkerPlacement.End,
            };

            graphic.Symbol = symbol;

            var points = new List<ArcGis.Objects.MapPoint>();

            foreach (var c in lineObject.GetCoordinates())
                points.Add(new ArcGis.Objects.MapPoint(c.Lon, c.Lat));

            graphic.Geometry = new ArcGis.Objects.Polyline(points);
            graphic.ZIndex = int.TryParse(color.ToHex(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var index) ? index : 0; ;
        }
        /// <summary>
        /// Draws a transparent-filled circle with only a black outline, so the object underneath
        /// stays visible. The z-index of 1000 puts it above the 0–100 values used elsewhere in this
        /// class.
        /// </summary>
        private void UpdateHighlightedOverlay(Gis.PointObject pointObject, Graphic graphic, System.Drawing.Color color, double diameter, double thickness)
        {
            var mapPoint = pointObject.Location;

            var symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, System.Drawing.Color.Transparent, diameter)
            {
                Outline = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, System.Drawing.Color.Black, thickness)
            };

            graphic.Geometry = mapPoint;
            graphic.Symbol = symbol;
            graphic.ZIndex = 1000;
        }

        /// <summary>
        /// BeginInvoke queues the move on the dispatcher thread and returns at once, so the order
        /// has not changed when this method returns. Index 0 is the first overlay in the
        /// collection, and Count - 1 is the last. Nothing happens if the overlay is not in the
        /// collection or is already in the target position.
        /// </summary>
        private void MoveOverlay(GraphicsOverlay overlay, bool bringToBack)
        {
            dispatcher.BeginInvoke(new Action(() =>
            {
                var overlays = MapView.GraphicsOverlays;
                if (overlays == null || overlays.Count == 0) return;
                var currentIndex = overlays.IndexOf(overlay);
                var newIndex = bringToBack ? 0 : overlays.Count - 1;
                if (currentIndex < 0 || newIndex < 0 || currentIndex == newIndex) return;
                overlays.Move(currentIndex, newIndex);
            }));
        }
        private void BringToFront(GraphicsOverlay overlay)
        {
            MoveOverlay(overlay, false);
        }
        private void BringToBack(GraphicsOverlay overlay)
        {
            MoveOverlay(overlay, true);
        }

        /// <summary>
        /// Fills the overlay's graphics in a fixed slot order: the position marker, the name label
        /// and the tour label, then an optional status or delay label, then one line per pair of
        /// neighbouring history records, and finally the history points when rendering is detailed.
        /// Slots are matched by index only, so a graphic can change role between calls. For
        /// example, a slot that held a delay label can become a history line. For that reason every
        /// slot gets its symbol, geometry and z-index set again on each call.
        /// </summary>
        private void UpdateOverlay(Vehicles.Vehicle vehicle, GraphicsOverlay overlay)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            var invertedZoomLevel = MapView.GetScaleAsInvertedGoogleMapsZoom();
            var densityLevel = GetDensityLevelForLineObjects(invertedZoomLevel);
            // Works on snapshots of the history and of the overlay graphics, so the loops below
            // index into lists whose contents stay fixed for this pass.
            var history = vehicle.History.ToList();
            var graphics = overlay.Graphics.ToList();
            var toAdd = new List<Graphic>();
            var graphicIndex = 0;

            // Detailed rendering, meaning arrows and history points, happens only while the
            // inverted zoom is at or below the configured threshold.
            var renderDetailed = invertedZoomLevel <= PrisatraLibraryConfiguration.Instance.VehicleFleet.DetailedRenderingZoomLevelThreshold;
            var renderArrows = PrisatraLibraryConfiguration.Instance.VehicleFleet.RenderArrows;
            var thickness = PrisatraLibraryConfiguration.Instance.VehicleFleet.LineThickness;

            #region Aktuelle Position

            var (positionPoint, positionPointAdded) = GetGraphic(graphics, graphicIndex++);
            if (positionPointAdded) toAdd.Add(positionPoint);

            // Any status other than Active draws the marker in gray instead of the vehicle color.
            positionPoint.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, vehicle.Status == Vehicles.VehicleStatus.Active ? vehicle.Color : System.Drawing.Color.Gray, 30);
            positionPoint.Geometry = new ArcGis.Objects.MapPoint(vehicle.Position.Lon, vehicle.Position.Lat);
            positionPoint.ZIndex = 0;

            var (nameGraphic, nameGraphicAdded) = GetGraphic(graphics, graphicIndex++);
            if (nameGraphicAdded) toAdd.Add(nameGraphic);

            nameGraphic.Symbol = new TextSymbol(vehicle.Name, System.Drawing.Color.Black, 18, HorizontalAlignment.Center, VerticalAlignment.Baseline) { FontWeight = FontWeight.Normal, OffsetX = 20, OffsetY = 15 };
            nameGraphic.Geometry = new ArcGis.Objects.MapPoint(vehicle.Position.Lon, vehicle.Position.Lat);
            nameGraphic.ZIndex = 100;

            var (tourGraphic, tourGraphicAdded) = GetGraphic(graphics, graphicIndex++);
            if (tourGraphicAdded) toAdd.Add(tourGraphic);

            tourGraphic.Symbol = new TextSymbol(vehicle.Tour?.Name ?? "Keine Tour ausgewählt", System.Drawing.Color.Black, 10, HorizontalAlignment.Center, VerticalAlignment.Baseline) { OffsetX = 20, OffsetY = -5 };
            tourGraphic.Geometry = new ArcGis.Objects.MapPoint(vehicle.Position.Lon, vehicle.Position.Lat);
            tourGraphic.ZIndex = 100;

            if (vehicle.Status == Vehicles.VehicleStatus.Inactive)
            {
                var (inactiveGraphic, inactiveGraphicAdded) = GetGraphic(graphics, graphicIndex++);
                if (inactiveGraphicAdded) toAdd.Add(inactiveGraphic);

                inactiveGraphic.Symbol = new TextSymbol("Inaktiv seit " + vehicle.InactiveDuration.ToHumanString(), System.Drawing.Color.Black, 10, HorizontalAlignment.Center, VerticalAlignment.Baseline) { OffsetX = 20, OffsetY = -15 };
                inactiveGraphic.Geometry = new ArcGis.Objects.MapPoint(vehicle.Position.Lon, vehicle.Position.Lat);
                inactiveGraphic.ZIndex = 100;
            }
            else if (vehicle.Status == Vehicles.VehicleStatus.Active)
            {
                // The delay label appears only when the watchdog delay is positive. Minutes are
                // truncated, so a 90-second delay reads as 1 minute.
                if (Vehicles.VehicleWatchdog.Instance.VehicleMonitoringDelay.TotalSeconds > 0)
                {
                    var (vehicleDelayGraphic, vehicleDelayGraphicAdded) = GetGraphic(graphics, graphicIndex++);
                    if (vehicleDelayGraphicAdded) toAdd.Add(vehicleDelayGraphic);

                    vehicleDelayGraphic.Symbol = new TextSymbol($"Verzögert um {(int)Vehicles.VehicleWatchdog.Instance.VehicleMonitoringDelay.TotalMinutes} Minuten", System.Drawing.Color.Black, 10, HorizontalAlignment.Center, VerticalAlignment.Baseline) { OffsetX = 20, OffsetY = -15 };
                    vehicleDelayGraphic.Geometry = new ArcGis.Objects.MapPoint(vehicle.Position.Lon, vehicle.Position.Lat);
                    vehicleDelayGraphic.ZIndex = 100;
                }
            }

            #endregion

            // These two symbols are built once and shared by every history segment in this pass.
            var historyLineSymbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, vehicle.Color, thickness);

            var lineSymbolArrows = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, vehicle.Color, thickness)
            {
                MarkerPlacement = SimpleLineSymbolMarkerPlacement.End,
                MarkerStyle = SimpleLineSymbolMarkerStyle.Arrow
            };

            #region Verlauf (Basispfeil)

            if (RenderVehicleConfiguration.RenderHistory)
            {
                var densityCounter = 0;
                var representativeHistoryRecords = new List<Vehicles.VehicleHistoryRecord>();

                // history[0] is checked here because the loop below stops at i = 1. The point list
                // therefore starts with history[0], followed by records from the last index down
                // to index 1.
                if (history.Any())
                {
                    var historyRenderConfiguration = Configuration.PrisatraLibraryConfiguration.Instance.VehicleFleet[history[0].Type];
                    if (historyRenderConfiguration != null && historyRenderConfiguration.Size > 0)
                        representativeHistoryRecords.Add(history[0]);
                }

                // Draws n - 1 segments for n records, and none for zero or one record. Because of
                // short-circuit evaluation, densityCounter advances only while renderDetailed and
                // renderArrows are both true. Example: 5 records with densityLevel 4 give counter
                // values 0 to 3, so only the first segment drawn (i = 4) gets an arrow.
                for (var i = history.Count - 1; i > 0; i--)
                {
                    var (historyLine, historyLineAdded) = GetGraphic(graphics, graphicIndex++);
                    if (historyLineAdded) toAdd.Add(historyLine);

                    historyLine.Geometry = new ArcGis.Objects.Polyline(new[] { history[i].Location, history[i - 1].Location });

                    historyLine.Symbol = renderDetailed && renderArrows && (densityCounter++ % densityLevel) == 0 ? lineSymbolArrows : historyLineSymbol;

                    historyLine.ZIndex = 1;

                    var historyRenderConfiguration = Configuration.PrisatraLibraryConfiguration.Instance.VehicleFleet[history[i].Type];
                    // A record gets a point marker only if its type has a configuration with a
                    // positive size. The history point loop below relies on this when it reads
                    // cfg without a null check.
                    if (historyRenderConfiguration != null && historyRenderConfiguration.Size > 0)
                        representativeHistoryRecords.Add(history[i]);
                }

                #region Verlauf (Punkte)

                if (renderDetailed)
                    foreach (var vehicleHistoryRecord in representativeHistoryRecords)
                    {
                        var (historyPoint, historyPointAdded) = GetGraphic(graphics, graphicIndex++);
                        if (historyPointAdded) toAdd.Add(historyPoint);

                        var cfg = PrisatraLibraryConfiguration.Instance.VehicleFleet[vehicleHistoryRecord.Type];

                        historyPoint.Geometry = vehicleHistoryRecord.Location;
                        historyPoint.Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, cfg.Color, cfg.Size);
                        historyPoint.ZIndex = 2;
                    }

                #endregion
            }

            #endregion

            #region Cleanup

            // Slots past graphicIndex are hidden, not removed, so they can be reused on a later
            // update. GetGraphic has already made every slot used in this pass visible, including
            // the new ones in toAdd.
            for (var i = 0; i < graphics.Count; i++)
            {
                graphics[i].IsVisible = i < graphicIndex;
            }

            // The new graphics are added to the overlay while lockObject is held. Any exception
            // from AddRange is caught and discarded, and the method then finishes normally.
            try
            {
                lock (lockObject)
                {
                    overlay.Graphics.AddRange(toAdd);
                }
            }
            catch (Exception) { }

            #endregion

            sw.Stop();
        }
    }
}
