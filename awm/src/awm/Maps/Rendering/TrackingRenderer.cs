/*
 * Draws a recorded tracking on the map: a density-thinned polyline or per-segment arrows, point
 * markers below a zoom threshold, and optional speed, comment and meta-data labels. It also draws
 * a highlight over selected points and a fixed-length tail around one selected waypoint. Pens are
 * built from a TrackingConfiguration in the constructor and partly updated by its PropertyChanged
 * handler. Point markers go to a PointBaseRenderer that shares the same configuration.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;
using zalnetec.awm.Gis;

namespace zalnetec.awm.Maps.Rendering
{
    public class TrackingRenderer
    {

        public bool RenderSpeeds { get; set; }

        public bool RenderComments { get; set; }

        public bool RenderMetaData { get; set; }

        /// <summary>
        /// Default pens for all trackings; Render replaces them per call only for trackings with
        /// their own colour.
        /// </summary>
        public Pen ArrowPen { get; private set; }

        public Pen Pen { get; private set; }

        private PointBaseRenderer pointBaseRenderer;

        private Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);

        private Pen highlightPen;

        private Pen tailPen;

        private TrackingConfiguration config;

        public TrackingRenderer(TrackingConfiguration  config)
        {
            this.config = config;
            config.PropertyChanged += config_PropertyChanged;
            pointBaseRenderer = new PointBaseRenderer(config);
            Pen = new Pen(config.LineColor, config.LineThickness);
            ArrowPen = new Pen(config.LineColor, config.LineThickness);
            ArrowPen.CustomEndCap = new AdjustableArrowCap(config.ArrowWidth, config.ArrowHeight);
            // Alpha 100 and width at least 9: thickness 2 gives Max(9, 6) = 9, thickness 4 gives
            // 12.
            highlightPen = new Pen(Color.FromArgb(100, config.LineColor), Math.Max(9, config.LineThickness * 3));
            highlightPen.EndCap = LineCap.ArrowAnchor;
            highlightPen.StartCap = LineCap.Round;
            // Built once; the PropertyChanged handler does not touch this pen.
            tailPen = new Pen(Color.FromArgb(100, config.LineColorTailMode), config.LineThicknessTailMode);
            tailPen.EndCap = LineCap.ArrowAnchor;
            tailPen.StartCap = LineCap.Round;
        }

        private void config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only colour, thickness and arrow size changes are applied; the highlight colour and
            // the whole tail pen keep their constructor values.
            if (e.PropertyName.Equals("LineColorName") || e.PropertyName.Equals("LineColor"))
            {
                Pen.Color = config.LineColor;
                ArrowPen.Color = config.LineColor;
            }
            else if (e.PropertyName.Equals("LineThickness"))
            {
                Pen.Width = config.LineThickness;
                ArrowPen.Width = config.LineThickness;
                highlightPen.Width = Math.Max(9, config.LineThickness * 3);
            }
            else if (e.PropertyName.Equals("ArrowHeight") || e.PropertyName.Equals("ArrowWidth"))
            {
                ArrowPen.CustomEndCap = new AdjustableArrowCap(config.ArrowWidth, config.ArrowHeight);
            }
        }

        public void Render(Tracking tracking, System.Drawing.Graphics g, Zennetia.SyraLor.RenderContext rc)
        {
            // The visible area runs from pixel (0,0) to the map size; a tracking whose bounding
            // box does not intersect it is skipped entirely.
            var bboxMap = rc.Map.XYtoBoundingBox(0, 0, rc.Map.Size.Width, rc.Map.Size.Height);
            var bboxTracking = tracking.GetBoundingBox();
            if (!bboxMap.Intersects(bboxTracking))
                return;

            Pen rPen = Pen;
            Pen rArrowPen = ArrowPen;
            // Color.Transparent means "use the configured colour"; any other colour gets pens for
            // this call with the configured width and arrow cap.
            if (tracking.Color != Color.Transparent)
            {
                rPen = new Pen(tracking.Color, Pen.Width);
                rArrowPen = (Pen) ArrowPen.Clone();
                rArrowPen.Color = tracking.Color;
            }

            // FilterByDensity is passed the zoom divided by 5 and truncated, e.g. zoom 12 gives 2.
            // points is converted from drawPoints, so both share indexes, which the label loop
            // relies on.
            var drawPoints = tracking.FilterByDensity((int)((rc.Map.Zoom / 5d)));
            var points = SyralorHelper.Convert(rc.Map, drawPoints.GetCoordinates());

            // Lines need at least two pixel points and a positive configured thickness; the
            // tracking's own colour does not change that check.
            if (points.Length > 1 && config.LineThickness > 0)
            {
                // Each segment is drawn separately so each gets its own arrowhead, but only when
                // arrows are enabled and the zoom is below the detail threshold.
                if (config.RenderArrows && rc.Map.Zoom < config.DetailedRenderingZoomLevelThreshold)
                {
                    for (int i = 0; i < points.Length - 1; i++)
                    {
                        g.DrawLine(rArrowPen, points[i], points[i + 1]);
                    }
                }
                else
                {
                    g.DrawLines(rPen, points);
                }
            }
            if (rc.Map.Zoom < config.DetailedRenderingZoomLevelThreshold)
            {
                pointBaseRenderer.Render(drawPoints, g, rc);
            }
            for (int i = 0; i < drawPoints.Count; i++)
            {
                // ofs stacks labels under the point: the speed sits at +5, and a comment then
                // moves down to +20.
                int ofs = 5;

                if (RenderSpeeds && drawPoints[i].Speed > 0)
                {
                    g.DrawString(drawPoints[i].Speed.ToInvariantString(0) + " km/h", font, Brushes.Black, new Point(points[i].X + 5, points[i].Y + ofs));
                    ofs += 15;
                }
                if (RenderComments && drawPoints[i].HasComment)
                {
                    var size = g.MeasureString(drawPoints[i].Comment, font);
                    // The white box starts at the point's pixel and is the text size plus margins,
                    // so the text behind it stays readable.
                    g.FillRectangle(Brushes.White, points[i].X, points[i].Y, size.Width + 15, size.Height + 5);
                    g.DrawString(drawPoints[i].Comment, font, Brushes.Black, new Point(points[i].X + 8, points[i].Y + ofs));
                }
            }

            if (RenderMetaData)
            {
                // Meta data iterates every point of the tracking, not the density-filtered ones,
                // so points thinned out of the line can still get labels.
                foreach (var point in tracking)
                {
                    if (!point.MetaTag.Equals(MetaTag.UNKNOWN))
                    {
                        string str = null;
                        switch (point.MetaTag)
                        {
                            case MetaTag.BAG_COUNT:
                                str = $"{point.MetaValue.ToStringIfNotNull()}x Säcke";
                                break;
                            case MetaTag.TWO_WHEEL_COUNT:
                                str = $"{point.MetaValue.ToStringIfNotNull()}x 2-Rad";
                                break;
                            case MetaTag.FOUR_WHEEL_COUNT:
                                str = $"{point.MetaValue.ToStringIfNotNull()}x 4-Rad";
                                break;
                        }
                        // Tags other than the three handled leave str null and produce no label.
                        if (!string.IsNullOrEmpty(str))
                        {
                            Point p = SyralorHelper.Convert(rc.Map, point.Position);
                            var size = g.MeasureString(str, font);
                            g.FillRectangle(Brushes.White, p.X + 7, p.Y, size.Width + 10, size.Height + 3);
                            g.DrawString(str, font, Brushes.Black, p.X + 10, p.Y + 2);
                        }
                    }
                }
            }

        }

        public void RenderHighlight(IReadOnlyCollection<TrackingWaypoint> selectedPoints, System.Drawing.Graphics g, Zennetia.SyraLor.RenderContext rc)
        {
            // With fewer than two selected points nothing is drawn, since a polyline needs at
            // least two points.
            if (selectedPoints.Count >= 2)
            {
                Point[] points = SyralorHelper.Convert(rc.Map, selectedPoints.Select(p => p.Position).ToList());
                g.DrawLines(highlightPen, points);
            }
        }

        /// <summary>
        /// Builds a polyline around the selected waypoint: forward up to LengthFrontTail meters and
        /// backward up to LengthBackTail meters, cutting the last segment on each side with an
        /// interpolated end point. It draws the polyline with the tail pen and adds point markers
        /// below the zoom threshold.
        /// </summary>
        public void RenderTail(Tracking tracking, TrackingWaypoint selectedPoint, RenderContext rc, Graphics graphics)
        {
            if (selectedPoint == null)
            {
                return;
            }

            List<TrackingWaypoint> waypoints = new List<TrackingWaypoint>();

            int index = tracking.IndexOf(selectedPoint);

            double currentLength = 0;
            TrackingWaypoint prevPoint = selectedPoint;
            waypoints.Add(selectedPoint);
            for (int i = index + 1; i < tracking.Count; i++)
            {
                var current = tracking[i];
                double distance = prevPoint.Position.QuickDistanceTo(current.Position, DistanceUnit.Meters);
                // Example: LengthFrontTail 50, 40 m gathered, next segment 15 m; 55 is not below
                // 50, so an end point is placed 10 m from prevPoint toward current and the loop
                // stops.
                if (distance + currentLength < config.LengthFrontTail)
                {
                    currentLength += distance;
                    waypoints.Add(current);
                }
                else
                {
                    TrackingWaypoint tailEnd = new TrackingWaypoint();
                    var heading = MathUtil.GetHeading(prevPoint.Position, current.Position);
                    tailEnd.Position = MathUtil.MoveAhead(prevPoint.Position, heading, config.LengthFrontTail - currentLength, DistanceUnit.Meters);
                    waypoints.Add(tailEnd);
                    break;
                }
                prevPoint = current;
            }

            currentLength = 0;
            prevPoint = selectedPoint;
            for (int i = index - 1; i >= 0; i--)
            {
                var current = tracking[i];
                double distance = prevPoint.Position.QuickDistanceTo(current.Position, DistanceUnit.Meters);
                if (distance + currentLength < config.LengthBackTail)
                {
                    currentLength += distance;
                    // Inserting at index 0 keeps the list in track order from the back end to the
                    // front end, which DrawLines needs.
                    waypoints.Insert(0, current);
                }
                else
                {
                    TrackingWaypoint tailEnd = new TrackingWaypoint();
                    var heading = MathUtil.GetHeading(prevPoint.Position, current.Position);
                    tailEnd.Position = MathUtil.MoveAhead(prevPoint.Position, heading, config.LengthBackTail - currentLength, DistanceUnit.Meters);
                    waypoints.Insert(0, tailEnd);
                    break;
                }
                prevPoint = current;
            }

            // A lone selected point whose neighbours are all beyond both tails gives fewer than
            // two waypoints, so no line is drawn.
            if (waypoints.Count >= 2)
            {
                Point[] points = SyralorHelper.Convert(rc.Map, waypoints.Select(p => p.Position).ToList());
                graphics.DrawLines(tailPen, points);
            }

            if (rc.Map.Zoom < config.DetailedRenderingZoomLevelThreshold)
            {
                pointBaseRenderer.Render(waypoints, graphics, rc);
            }
        }

    }
}
