/*
 * Draws a road network onto a System.Drawing Graphics surface, using the map projection held in a
 * render context. The public Render stores the context in a field and hands over to the private
 * overload. That overload walks a copy of the arcs and skips invalid ones and ones outside the
 * visible map. Each remaining arc is thinned by a zoom-dependent step, projected to pixels,
 * stroked with a pen styled by its flags and marked at its waypoints, and its end intersections go
 * to an IntersectionRenderer. When enabled, node comments and a labelled square grid around the
 * network's raster center are drawn as well.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;
using System.Drawing;

namespace zalnetec.awm.Maps.Rendering
{
    /// <summary>
    /// Logik für das Zeichnen von Straßennetzen.
    /// </summary>
    public class RoadNetworkRenderer : PropertyChangedNotifier
    {
        /// <summary>
        /// Built once from the intersection configuration in the constructor and reused for every
        /// arc endpoint in every render.
        /// </summary>
        private IntersectionRenderer intersectionRenderer;

        private RoadNetworkConfiguration roadNetworkConfig;

        /// <summary>
        /// Not changed anywhere in this class, so the visible-area test in Render always runs.
        /// </summary>
        bool checkBoundingBoxes = true;

        public RoadNetworkRenderer(RoadNetworkConfiguration config, IntersectionConfiguration intersectionConfig)
        {
            roadNetworkConfig = config;
            intersectionRenderer = new IntersectionRenderer(intersectionConfig);
        }
        private bool renderComments;
        /// <summary>
        /// Kommentare rendern.
        /// </summary>
        public bool RenderComments
        {
            get { return renderComments; }
            set
            {
                renderComments = value;
                // Raises the notification only after the field is updated, so listeners reading
                // the property see the new value.
                OnPropertyChanged(nameof(RenderComments));
            }
        }
        private bool renderRaster;
        /// <summary>
        /// Raster rendern.
        /// </summary>
        public bool RenderRaster
        {
            get { return renderRaster; }
            set
            {
                renderRaster = value;
                OnPropertyChanged(nameof(RenderRaster));
            }
        }

        /// <summary>
        /// Set by the public Render before the private overload runs; the coordinate helpers and
        /// the private Render read renderContext.Map, so they depend on a context having been
        /// stored first.
        /// </summary>
        Zennetia.SyraLor.RenderContext renderContext;

        private void ConvertCoordinate(out int x, out int y, LatLon coordinate)
        {
            renderContext.Map.LatLontoXY(out x, out y, coordinate);
        }

        private System.Drawing.Point[] ConvertCoordinates(IReadOnlyCollection<LatLon> coordinates)
        {
            return SyralorHelper.Convert(renderContext.Map, coordinates);
        }

        /// <summary>
        /// Straßennetz rendern.
        /// </summary>
        public void Render(RoadNetwork graph, System.Drawing.Graphics g, Zennetia.SyraLor.RenderContext rc)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            // With a null graph nothing is drawn and any previously stored context stays in place.
            if (graph != null)
            {
                this.renderContext = rc;
                Render(graph, g);
            }

            stopwatch.Stop();
        }

        /// <summary>
        /// Straßennetz zeichnen.
        /// </summary>
        private void Render(RoadNetwork graph, System.Drawing.Graphics g)
        {
            int nodes = 0;
            int graphicsPoints = 0;
            int intStep;

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            // Anti-aliasing is set on the caller's Graphics object and stays in effect after this
            // method returns.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Vorhaltung der schon gezeichneten Intersections, um Untersection-Wiederholungen um ein Vielfaches zu reduzieren
            var doneIntersections = new HashSet<Intersection>();

            BoundingBox boundingbox = renderContext.Map.GetBoundingBox();

            //Nochmalige Kopie erstellt, da sonst bei oft rerendern ständig graph.Arcs beschädigt wurde.
            foreach (Arc arc in graph.ToList())
            {
                if (!arc.IsValid())
                    continue;

                // An exception from one arc is written to the console and the loop moves on to the
                // next arc; whatever that arc had already drawn stays on the surface.
                try
                {
                    //If we should check bounding boxes
                    // there is no need to draw graph that does not intersect Map size 
                     if (checkBoundingBoxes && !arc.GetBoundingBox().Intersects(boundingbox)) 
                        continue;



                    // Counts the arc's inner nodes plus its two end points; this and
                    // graphicsPoints are only accumulated.
                    nodes += arc.Nodes.Count + 2;

                    // Truncated half of the zoom, used both as the density step and as the
                    // short-arc threshold: zoom 45 gives 22, which exceeds 20, so arcs under 100 m
                    // are dropped; zoom 41 gives 20, so they are kept.
                    intStep = (int)(renderContext.Map.Zoom / 2.0);

                    // kurze Strecken (< 100 m) werden bei hohem Zoom nicht gezeichnet.
                    if (intStep > 20)
                    {
                        var arcLength = arc.GetLength(DistanceUnit.Meters);

                        if (arcLength < 100)
                            continue;
                    }

                    // The waypoint loop below indexes points by position in filteredNodes, so it
                    // relies on the conversion yielding one point per node, in order.
                    IList<Node> filteredNodes = arc.GetAllNodes(true).FilterByDensity(intStep);
                    Point[] points = SyralorHelper.Convert(renderContext.Map, filteredNodes.GetCoordinates());

                    // With zero thickness or no points the arc line is skipped, but waypoints and
                    // intersections below are still handled.
                    if (points.Length > 0 &&
                        roadNetworkConfig.LineThickness > 0)
                    {
                        Color arc_color = Color.Transparent;

                        // BothSides arcs get their own colour; every other arc type uses the
                        // right-side colour.
                        if (arc.Type == ArcType.BothSides)
                            arc_color = roadNetworkConfig.LineColorBothSides;
                        else
                            arc_color = roadNetworkConfig.LineColorRightSide;

                        System.Drawing.Pen streetPen = new System.Drawing.Pen(
                            arc_color,
                            roadNetworkConfig.LineThickness);

                        streetPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        streetPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                        streetPen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;

                        // The order of these checks matters: a disabled arc ends up DashDotDot
                        // even if it is also backwards-preferred, and a preferred arc uses
                        // PreferredLineThickness instead of LineThickness.
                        if (arc.IsBackwardsPreferred)
                            streetPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

                        if (arc.IsPreferred)
                            streetPen.Width = roadNetworkConfig.PreferredLineThickness;

                        if (arc.IsDisabled)
                            streetPen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;

                        graphicsPoints += points.Length;

                        // One-way arcs replace the arrow end cap with a 4×4 custom arrow and are
                        // drawn segment by segment, so every segment carries its own arrowhead.
                        // Other arcs are one polyline with a single arrow at the end.
                        if (arc.IsOneway)
                        {
                            System.Drawing.Drawing2D.AdjustableArrowCap customArrow = new System.Drawing.Drawing2D.AdjustableArrowCap(4, 4);
                            streetPen.CustomEndCap = customArrow;

                            for (int i = 0; i < points.Length - 1; i++)
                            {
                                g.DrawLine(streetPen, points[i], points[i + 1]);
                            }
                        }
                        else
                        {
                            g.DrawLines(streetPen, points);
                        }
                    }

                    // This default size is never used for drawing, because a waypoint size of zero
                    // or less leaves the brush null and no dots are drawn.
                    var size = new System.Drawing.Size(4, 4);
                    System.Drawing.Brush waypointBrush = null;

                    if (roadNetworkConfig.WaypointRendering.Size> 0)
                    {
                        size = new System.Drawing.Size(roadNetworkConfig.WaypointRendering.Size, roadNetworkConfig.WaypointRendering.Size);

                        // The brush only decides whether waypoint dots are drawn; the dots
                        // themselves are filled with the black brush.
                        if (arc.Type == ArcType.BothSides)
                            waypointBrush = new System.Drawing.SolidBrush(roadNetworkConfig.LineColorBothSides);
                        else
                            waypointBrush = new System.Drawing.SolidBrush(roadNetworkConfig.LineColorRightSide);
                    }

                    for (int i = 0; i < filteredNodes.Count; i++)
                    {
                        var point = points[i];

                        // Nodes with a comment always get an info icon, whatever the waypoint
                        // size; other nodes get a dot only when waypoint rendering is enabled.
                        if (!String.IsNullOrEmpty(filteredNodes[i].Comment))
                            IconRenderer.DrawInfo(point.X, point.Y, g);
                        else
                            if (waypointBrush != null) DrawPoint(point.X, point.Y, System.Drawing.Brushes.Black, size, g);
                    }

                    // Both ends are checked before either is added to the set, and the set then
                    // stops later arcs that share these intersections from drawing them again.
                    if (!doneIntersections.Contains(arc.Begin))
                    {
                        intersectionRenderer.Render(arc.Begin, g, renderContext);
                    }
                    if (!doneIntersections.Contains(arc.End))
                    {
                        intersectionRenderer.Render(arc.End, g, renderContext);
                    }

                    doneIntersections.Add(arc.Begin);
                    doneIntersections.Add(arc.End);

                    // This runs inside the per-arc loop and draws the commented nodes of the whole
                    // graph. The text position is offset by the comment size from the global
                    // configuration.
                    if (RenderComments)
                    {
                        foreach (Node node in graph.GetAllNodes(true).Where(n => n.HasComment))
                        {
                            g.DrawString(node.Comment, System.Drawing.SystemFonts.DefaultFont, System.Drawing.Brushes.Black
                                , SyralorHelper.ConvertF(renderContext.Map, node.Position, PrisatraLibraryConfiguration.Instance.ArcRoutes[PointBaseType.KOMMENTAR].Size, 0));
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }
            }

            stopwatch.Stop();

            // The grid is drawn after all arcs; an invalid raster center or a size of zero or less
            // skips it.
            if (RenderRaster)
            {
                //Check Raster
                if (!graph.RasterCenter.IsReallyValid() || graph.RasterSize <= 0)
                    return;

                System.Diagnostics.Stopwatch rasterStopwatch = System.Diagnostics.Stopwatch.StartNew();

                // Alpha 50 keeps the grid lines faint, and alpha 150 keeps the labels readable
                // without covering the roads.
                Pen gridPen = new System.Drawing.Pen(new System.Drawing.SolidBrush(Color.FromArgb(50, Color.Black)), 2);
                Brush gridTextBrush = new System.Drawing.SolidBrush(Color.FromArgb(150, Color.Black));
                BoundingBox bb = graph.GetBoundingBox();
                LatLon latlongridtmp = graph.RasterCenter;

                //Move to TopLeft Corner
                latlongridtmp = MathUtil.MoveAhead(latlongridtmp, 270, graph.RasterSize / 2, DistanceUnit.Meters);
                latlongridtmp = MathUtil.MoveAhead(latlongridtmp, 0, graph.RasterSize / 2, DistanceUnit.Meters);

                int rownum = 0; int colnum = 0; int topColnum;
                // Steps north one cell at a time until past the network's top edge, so colnum
                // counts vertical cells. If the top edge is 1200 m north with 1000 m cells, two
                // steps give colnum -2.
                while (latlongridtmp.Lat <= bb.TopLeft.Lat)
                {
                    colnum--;
                    latlongridtmp = MathUtil.MoveAhead(latlongridtmp, 0, graph.RasterSize, DistanceUnit.Meters);
                }
                // Steps west until past the left edge, counting horizontal cells in rownum; the
                // grid therefore starts at or beyond the network's top-left corner.
                while (latlongridtmp.Lon >= bb.TopLeft.Lon)
                {
                    rownum--;
                    latlongridtmp = MathUtil.MoveAhead(latlongridtmp, 270, graph.RasterSize, DistanceUnit.Meters);
                }

                // Remembers the starting latitude so that each new column of cells restarts at the
                // top row.
                LatLon latlonrow = latlongridtmp;
                topColnum = colnum;

                // The outer loop moves east one cell per pass, and the inner loop moves south one
                // cell per square until it passes the bottom edge.
                while (latlongridtmp.Lon <= bb.TopRight.Lon)
                {
                    while (latlongridtmp.Lat >= bb.BottomLeft.Lat)
                    {
                        System.Drawing.Point pt = SyralorHelper.Convert(renderContext.Map, latlongridtmp, 0, 0);
                        // The cell size in pixels is recomputed for every cell but gives the same
                        // value within one render.
                        double dbgridsizepx = SyralorHelper.ConvertToPixel(renderContext.Map, graph.RasterSize, DistanceUnit.Meters);
                        // The projected corner is the square's top-left, and the square has equal
                        // pixel sides.
                        g.DrawRectangle(gridPen, (float)pt.X, (float)pt.Y, (float)dbgridsizepx, (float)dbgridsizepx);

                        string cellLabel = String.Format("{0} {1}", rownum, colnum);
                        g.DrawString(cellLabel, System.Drawing.SystemFonts.DefaultFont, gridTextBrush, (float)(pt.X + 10), (float)(pt.Y + 10));
                        colnum++;
                        latlongridtmp = MathUtil.MoveAhead(latlongridtmp, 180, graph.RasterSize, DistanceUnit.Meters);
                    }
                    // Resets only the latitude to the top row before moving east, keeping the
                    // longitude reached so far.
                    latlongridtmp.Lat = latlonrow.Lat;
                    latlongridtmp = MathUtil.MoveAhead(latlongridtmp, 90, graph.RasterSize, DistanceUnit.Meters);
                    rownum++;
                    colnum = topColnum;
                }
                rasterStopwatch.Stop();
            }
        }

        private void DrawPoint(int x, int y, System.Drawing.Brush brush, System.Drawing.Size size, System.Drawing.Graphics g)
        {
            // Subtracts half the size to center the dot on the point: size 4 at (10,10) fills a
            // 4×4 ellipse starting at (8,8).
            g.FillEllipse(brush, (float)(x - size.Width / 2d), (float)(y - size.Height / 2d), (float)size.Width, (float)size.Height);
        }
    }
}
