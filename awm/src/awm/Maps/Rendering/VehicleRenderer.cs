/*
 * Draws vehicles onto a map image with System.Drawing. For the current position it draws a colored
 * marker with name and status text; it also draws a ring for a ghost position, and the recorded
 * history as a trail plus per-type point symbols. Geographic positions become pixels through the
 * render context's map, while colors, line width, arrow mode, history delay and the zoom threshold
 * come from a VehicleFleetConfiguration. The pens and brush are shared across calls: the
 * configuration's PropertyChanged handler resets them, and RenderHistory recolors them for each
 * vehicle it draws, so their color at any moment depends on the last call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Vehicles;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
    /// <summary>
    /// One instance serves many vehicles and subscribes to the configuration's PropertyChanged in
    /// its constructor.
    /// </summary>
    public class VehicleRenderer
    {
        #region Vars

        /// <summary>
        /// Supplies line color, thickness, arrow mode, history delay, the zoom threshold and
        /// per-point-type render settings.
        /// </summary>
        protected VehicleFleetConfiguration config;
        private Pen redLinePen;
        private Pen blueLinePen;
        private Pen grayLinePen;
        private Font nameFont;
        private Font smallFont;

        private Bitmap icon;


        private Brush waypointBrush;
        private Pen arrowPen;
        /// <summary>
        /// Built from the configuration's color and thickness. This pen draws solid trails, while
        /// arrowPen draws segments ending in an arrow head.
        /// </summary>
        private Pen pen;

        #endregion

        #region Construction

        public VehicleRenderer(VehicleFleetConfiguration config)
        {
            redLinePen = new Pen(Brushes.Red, 3);
            redLinePen.DashStyle = DashStyle.Dash;
            blueLinePen = new Pen(Brushes.Blue, 3);
            blueLinePen.DashStyle = DashStyle.Dash;
            // The gray dashed pen draws the ghost ring.
            grayLinePen = new Pen(Brushes.Gray, 3);
            grayLinePen.DashStyle = DashStyle.Dash;

            nameFont = new Font("Arial", 14, FontStyle.Bold);
            smallFont = new Font("Arial", 10, FontStyle.Regular);

            this.config = config;
            // The event subscription keeps this renderer referenced from the configuration for as
            // long as the configuration lives.
            this.config.PropertyChanged += config_PropertyChanged;

            waypointBrush = new SolidBrush(config.LineColor);
            pen = new Pen(config.LineColor, config.LineThickness);
            arrowPen = new Pen(config.LineColor, config.LineThickness);
            // The ArrowAnchor end cap puts an arrow head on the end point of every line drawn with
            // this pen.
            arrowPen.EndCap = LineCap.ArrowAnchor;
        }
        #endregion

        #region Public Methods

        private void config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Color changes replace the brush and recolor both pens, and thickness changes resize
            // both pens. Other property names are ignored.
            if (e.PropertyName.Equals("LineColorName") || e.PropertyName.Equals("LineColor"))
            {
                waypointBrush = new SolidBrush(config.LineColor);
                pen.Color = config.LineColor;
                arrowPen.Color = config.LineColor;
            }
            else if (e.PropertyName.Equals("LineThickness"))
            {
                pen.Width = config.LineThickness;
                arrowPen.Width = config.LineThickness;
            }
        }

        public void RenderVehicle(Vehicle vehicle, Graphics graphics, RenderContext rc)
        {
            // Vehicles without a valid position are skipped entirely, with no marker or label.
            if (vehicle.Position.IsValid)
            {
                int x = 0;
                int y = 0;
                rc.Map.LatLontoXY(out x, out y, vehicle.Position);

                string vehicleName = vehicle.Name;

                StringBuilder sb = new StringBuilder();

                // The first text line is the tour name, or a fixed notice when no tour is set.
                if (vehicle.Tour != null)
                {
                    sb.AppendLine(vehicle.Tour.Name);
                }
                else
                {
                    sb.AppendLine("hat keine Tour ausgewählt");

                }

                if (vehicle.Status == VehicleStatus.Inactive)
                {
                    // Inactive vehicles get a translucent gray marker (alpha 100 of 255) instead
                    // of their own color, plus their inactive duration.
                    Brush myBrush = new SolidBrush(Color.FromArgb(100, Color.Gray));

                    // The 16-pixel circle is centered on the pixel position, spanning x-8 to x+8.
                    graphics.FillEllipse(myBrush, x - 8, y - 8, 16, 16);
                    sb.AppendFormat(@"(Inaktiv seit: {0})", vehicle.InactiveDuration.ToHumanString(), 1);
                }
                else
                {
                    graphics.FillEllipse(new SolidBrush(vehicle.Color), x - 8, y - 8, 16, 16);

                    if (vehicle.Status == VehicleStatus.Active)
                    {
                        // The delay note appears only for active vehicles, and only when the
                        // watchdog delay is positive. Minutes are truncated, so a 90-second delay
                        // shows as 1.
                        if (VehicleWatchdog.Instance.VehicleMonitoringDelay.TotalSeconds > 0)
                        {
                            sb.AppendFormat(@"(Verzögert um {0} Minuten)", (int)VehicleWatchdog.Instance.VehicleMonitoringDelay.TotalMinutes);
                        }
                    }
                }

                // The name starts 17 pixels right of the center. The smaller status text sits 17
                // pixels lower, just under it.
                graphics.DrawString(vehicleName, nameFont, Brushes.Black, x + 17, y);
                graphics.DrawString(sb.ToString(), smallFont, Brushes.Black, x + 19, y + 17);

            }
        }


        public void RenderGhost(Graphics graphics, Zennetia.SyraLor.LatLon position, RenderContext rc)
        {
            if (position.IsValid)
            {
                int x = 0;
                int y = 0;

                rc.Map.LatLontoXY(out x, out y, position);

                // Draws a 30-pixel gray dashed ring with an 8-pixel dark red dot, both centered on
                // the position.
                graphics.DrawEllipse(grayLinePen, x - 15, y - 15, 30, 30);
                graphics.FillEllipse(Brushes.DarkRed, x - 4, y - 4, 8, 8);
            }
        }


        public void RenderHistory(Vehicle vehicle, Graphics g, RenderContext rc, HashSet<PointBaseType> renderPointTypeFilter = null)
        {
            #region Render History

            // The trail is drawn only when no point-type filter is given. With a filter, only the
            // matching points are drawn.
            if (renderPointTypeFilter == null)
            {
                // check if there intersection with history and render area
                BoundingBox renderArea = rc.Map.XYtoBoundingBox(0, 0, rc.Map.Size.Width, rc.Map.Size.Height);
                // The visible area is the bounding box of the map's pixel corners. If the
                // history's box misses it, the method returns early, so no points are drawn
                // either.
                bool renderHistory = renderArea.Intersects(vehicle.History.GetBoundingBox());

                if (!renderHistory)
                {
                    return;
                }

                // Rendering.
                Point[] history = SyralorHelper.Convert(rc.Map, vehicle.History.GetCoordinates().AsEnumerable().Reverse().ToList(), (int)(rc.Map.Zoom / 5));

                // A line needs at least two points, and a line thickness of 0 turns the trail off.
                if (history.Length > 1 && config.LineThickness > 0)
                {
                    // With arrows enabled and the zoom below the threshold, each segment is drawn
                    // separately so that every one gets its own arrow head. Otherwise one polyline
                    // is drawn.
                    if (config.RenderArrows && rc.Map.Zoom < config.DetailedRenderingZoomLevelThreshold)
                    {
                        // The shared pens take the vehicle's color and keep it until the next
                        // vehicle is drawn or the configuration changes.
                        arrowPen.Color = vehicle.Color;

                        for (int i = 0; i < history.Length - 1; i++)
                        {
                            g.DrawLine(arrowPen, history[i], history[i + 1]);
                        }
                    }
                    else
                    {
                        waypointBrush = new SolidBrush(vehicle.Color);
                        pen.Color = vehicle.Color;
                        g.DrawLines(pen, history);
                    }
                }
            }
            #endregion


            // draw points.
            RenderHistoryPoints(vehicle.History, g, rc, renderPointTypeFilter);
        }


        public void RenderHistoryPoints(IEnumerable<VehicleHistoryRecord> waypoints, Graphics g, RenderContext rc, HashSet<PointBaseType> renderPointTypeFilter)
        {
            #region Render Points
            int x;
            int y;

            // Points are drawn only below the same zoom threshold that enables arrows. At a higher
            // zoom this method draws nothing.
            if (rc.Map.Zoom < config.DetailedRenderingZoomLevelThreshold)
            {
                // Records newer than VehicleHistoryDelay minutes are held back. For example, with
                // a delay of 5 at 10:00, only records timed 9:55 or earlier are drawn.
                DateTime maxTime = DateTime.Now.Subtract(TimeSpan.FromMinutes(config.VehicleHistoryDelay));

                IEnumerable<VehicleHistoryRecord> closedEnumerable = waypoints.Where(vhr => vhr.Time <= maxTime);

                foreach (VehicleHistoryRecord record in closedEnumerable)
                {
                    if (renderPointTypeFilter == null || renderPointTypeFilter.Contains(record.Type))
                    {
                        rc.Map.LatLontoXY(out x, out y, record.Position);
                        // Point types without a render configuration are skipped.
                        PointBaseRenderConfiguration pointBaseConfig = config[record.Type];

                        if (pointBaseConfig != null)
                        {
                            pointBaseConfig.Render(x, y, g);

                            // The vehicle name and comment text are drawn only when a filter is
                            // given and includes KOMMENTAR, and only for KOMMENTAR records.
                            if (renderPointTypeFilter != null && record.Type == PointBaseType.KOMMENTAR && renderPointTypeFilter.Contains(PointBaseType.KOMMENTAR))
                            {
                                g.DrawString(record.Vehicle.Name, nameFont, Brushes.Black, x + 5, y);
                                g.DrawString(record.Comment, smallFont, Brushes.Black, x + 5, y + 20);
                            }
                        }
                    }
                }
            }

            #endregion
        }

        #endregion
    }

}
