/*
 * Draws a route given as latitude/longitude points onto a map surface. Render projects each LatLon
 * to pixels through the map in the RenderContext and strokes the polyline. If arrows have a
 * positive length, it then simplifies the geometry, compacts the pixel points with ConvertPoints
 * and hands them to ArrowPathPainter to draw direction arrows along the line. The renderer asks to
 * run in the PostLabelling render mode.
 */
namespace Zennetia.SyraLor.Mapping
{
    using NativeInterop;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    public class ArrowRenderer : IMapRenderer
    {
        private LatLon[] latLons;
        private Color lineColor;
        private int lineWidth;
        private ArrowProperties arrowProperties;
        private float miterLimit;

        /// <summary>
        /// Defaults to a 3-pixel blue line with blue arrows of length 10, width 30 and spacing 40.
        /// miterLimit is not set here and stays 0.
        /// </summary>
        public ArrowRenderer()
        {
            LineColor = Color.Blue;
            LineWidth = 3;
            ArrowProperties = new ArrowProperties
            {
                Color = Color.Blue,
                Length = 10,
                Width = 30,
                Spacing = 40
            };
        }

        public ArrowRenderer(Color lineColor, int lineWidth, ArrowProperties arrowProperties, float miterLimit)
            : this(lineColor, lineWidth, arrowProperties)
        {
            this.miterLimit = miterLimit;
        }

        public ArrowRenderer(Color lineColor, int lineWidth, ArrowProperties arrowProperties)
        {
            this.lineColor = lineColor;
            this.lineWidth = lineWidth;
            this.arrowProperties = arrowProperties;
            // Takes the miter limit a new Pen reports by default, so this overload keeps the
            // standard GDI+ value.
            miterLimit = new Pen(this.lineColor, lineWidth).MiterLimit;
        }

        public LatLon[] LatLons
        {
            get { return latLons; }
            set { latLons = value; }
        }

        public ArrowProperties ArrowProperties
        {
            get { return arrowProperties; }
            set { arrowProperties = value; }
        }

        /// <summary>
        /// Gets or sets the line color.
        /// </summary>
        /// <value>The color of the line.</value>
        public Color LineColor
        {
            get { return lineColor; }
            set { lineColor = value; }
        }

        /// <summary>
        /// Gets or sets the width of the line.
        /// </summary>
        /// <value>The width of the line.</value>
        public int LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = value; }
        }

        /// <summary>
        /// Gets or sets the miter limit property of the line.
        /// </summary>
        /// <value>The miter limit property.</value>
        public float MiterLimit
        {
            get { return miterLimit; }
            set { miterLimit = value; }
        }

        #region IMapRenderer Members

        /// <summary>
        /// Renders the vertices to the specified graphics.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="rc">The rc.</param>
        public void Render(Graphics graphics, RenderContext rc)
        {
            var points = new List<Point>();

            foreach (LatLon latlon in LatLons)
            {
                int x;
                int y;

                rc.Map.LatLontoXY(out x, out y, latlon);
                points.Add(new Point(x, y));
            }

            using (Pen pen = new Pen(lineColor, lineWidth))
            {
                pen.MiterLimit = miterLimit;
                Point[] pointArray = points.ToArray();

                // DrawLines needs at least two points. A zero line width skips the line but still
                // lets arrows be drawn.
                if (lineWidth > 0 && pointArray.Length > 1)
                {
                    graphics.DrawLines(pen, pointArray);
                }

                // ArrowPathPainter makes its own pen from ArrowProperties, so the arrows do not
                // use this line pen.
                if (arrowProperties.Length > 0)
                {
                    DrawArrows(graphics, LatLons, pointArray);
                }
            }
        }

        public RenderMode RequiredRendermodes { get { return RenderMode.PostLabelling; } }

        #endregion

        private void DrawArrows(Graphics graphics, LatLon[] latLons, Point[] points)
        {
            int[] xyMap;
            double[] elevation = new double[1];

            // Simplify fills xyMap with one entry per input point, and ConvertPoints then drops
            // every pixel point whose entry is negative.
            GeometryGeneralizer.Simplify(latLons, out xyMap, ref elevation, 0.5);

            Point[] convertedPoints = ConvertPoints(points, xyMap);

            ArrowPathPainter painter = new ArrowPathPainter(this.ArrowProperties);
            painter.Draw(graphics, convertedPoints);
        }

        /// <summary>
        /// Compacts points in place, keeping point 0 and then each point that differs from the last
        /// kept one and whose xyMap entry is not negative; xyMap is compacted alongside it. With
        /// points (0,0),(0,0),(5,5) and xyMap [0,1,2], the second point is skipped and (0,0),(5,5)
        /// is returned.
        /// </summary>
        private Point[] ConvertPoints(Point[] points, int[] xyMap)
        {
            int points1 = 1;
            // Only indices present in both arrays are examined. A null xyMap means none are
            // examined, yet point 0 is still returned when points is not empty.
            int numPoints = Math.Min(points.Length, xyMap?.Length ?? 0);

            for (int i = 1; i < numPoints; ++i)
            {
                if (points[i].X == points[points1 - 1].X && points[i].Y == points[points1 - 1].Y)
                {
                    continue;
                }

                if (xyMap[i] < 0)
                {
                    continue;
                }

                points[points1] = points[i];
                xyMap[points1] = xyMap[i];

                ++points1;
            }

            // points1 counts kept points and starts at 1, so the clamp stops an empty points array
            // from being overrun.
            numPoints = Math.Min(points1, points.Length);
            var returnPoints = new Point[numPoints];

            for (int i = 0; i < numPoints; ++i)
            {
                returnPoints[i] = points[i];
            }

            return returnPoints;
        }
    }
}
