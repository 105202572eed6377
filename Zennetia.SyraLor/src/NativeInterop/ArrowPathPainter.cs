/*
 * Splits a screen polyline into short arrow strokes placed at a fixed spacing along its length,
 * then draws them. BuildSegments walks the polyline once and carries the leftover gap from one
 * polyline segment into the next. When an arrow would run past a vertex, BuildSegments uses
 * FindArrowEnd to end it on a later segment. Draw then strokes each start/end pair with one pen
 * whose end cap is an arrow head, passing PenContext.DrawSegment to ForEach as the delegate.
 */
namespace NativeInterop
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;
    using Zennetia.SyraLor;

    internal class ArrowPathPainter
    {
        private ArrowProperties arrowProperties;

        public ArrowPathPainter(ArrowProperties arrowProperties)
        {
            this.arrowProperties = arrowProperties;
        }

        public void Draw(Graphics graphics, Point[] points)
        {
            GraphicsContext graphicsContext = new GraphicsContext();
            graphicsContext.graphics = graphics;
            List<ArrowSegment> list = this.BuildSegments(points);
            PenContext penContext = new PenContext();
            penContext.context = graphicsContext;
            // GDI+ draws a pen of width 0 one pixel wide, so only the cap gives the stroke its
            // visible size.
            penContext.pen = new Pen(arrowProperties.Color, 0f);
            try
            {
                // The cap uses half the configured width and length and is set as the end cap, so
                // each stroke gets its head at End, pointing away from Start.
                using (AdjustableArrowCap cap = new AdjustableArrowCap(((float)arrowProperties.Width) / 2f, ((float)arrowProperties.Length) / 2f))
                {
                    penContext.pen.CustomEndCap = cap;
                    list.ForEach(new Action<ArrowSegment>(penContext.DrawSegment));
                }
            }
            finally
            {
                if (penContext.pen != null)
                {
                    ((IDisposable)penContext.pen).Dispose();
                }
            }
        }

        /// <summary>
        /// Fewer than two points give an empty list. spacing holds the distance still to cover
        /// before the next arrow may start, and it goes back to Spacing after each arrow.
        /// </summary>
        private List<ArrowSegment> BuildSegments(Point[] points)
        {
            double spacing = arrowProperties.Spacing;
            List<ArrowSegment> list = new List<ArrowSegment>();
            for (int i = 1; i < points.Length; i++)
            {
                PointD current = new PointD((double)points[i - 1].X, (double)points[i - 1].Y);
                PointD next = new PointD((double)points[i].X, (double)points[i].Y);
                double distance = MathUtil.Distance(next, current);
                // Arrows keep being placed on this segment while more than the remaining gap is
                // left on it; after each arrow, current moves to that arrow's end.
                while ((distance > spacing) && (distance > 0.0))
                {
                    next = new PointD((double)points[i].X, (double)points[i].Y);
                    PointD direction = MathUtil.Direction(next, current);
                    PointD arrowEnd;
                    PointD arrowStart = new PointD();
                    arrowStart.X = current.X + (spacing * direction.X);
                    arrowStart.Y = current.Y + (spacing * direction.Y);
                    // This arrow would pass points[i], so FindArrowEnd looks on the following
                    // segments for the point at distance Length from arrowStart. i then jumps to
                    // that segment; if no segment is hit, building stops and the arrows found so
                    // far are returned.
                    if (distance < (spacing + arrowProperties.Length))
                    {
                        int nextIndex;
                        if (FindArrowEnd(i, points, arrowStart, arrowProperties.Length, out arrowEnd, out nextIndex))
                        {
                            i = nextIndex;
                        }
                        else
                        {
                            return list;
                        }
                    }
                    else
                    {
                        arrowEnd = new PointD();
                        arrowEnd.X = arrowStart.X + (arrowProperties.Length * direction.X);
                        arrowEnd.Y = arrowStart.Y + (arrowProperties.Length * direction.Y);
                    }
                    list.Add(new ArrowSegment { Start = arrowStart, End = arrowEnd });
                    // points[i] is read again because i may have just moved forward.
                    next = new PointD((double)points[i].X, (double)points[i].Y);
                    current = new PointD(arrowEnd.X, arrowEnd.Y);
                    distance = MathUtil.Distance(next, current);
                    spacing = arrowProperties.Spacing;
                }
                // The unused tail of this segment counts toward the next gap. With Spacing 40 and
                // 15 units left after the last arrow, the next segment needs only 25 before its
                // first arrow; the clamp keeps the gap from going negative.
                spacing -= distance;
                spacing = Math.Max(0.0, spacing);
            }
            return list;
        }

        /// <summary>
        /// Tests segments from points[startIndex]..points[startIndex+1] onward and takes the first
        /// one that IntersectLineCircle reports as hit by the circle of radius length around start,
        /// using the first point returned. With no hit, end is a default point and endIndex stays
        /// startIndex.
        /// </summary>
        private static bool FindArrowEnd(int startIndex, Point[] points, PointD start, double length, out PointD end, out int endIndex)
        {
            for (int i = startIndex + 1; i < points.Length; i++)
            {
                List<PointD> list;
                if (MathUtil.IntersectLineCircle(new PointD((double)points[i - 1].X, (double)points[i - 1].Y), new PointD((double)points[i].X, (double)points[i].Y), new PointD(start.X, start.Y), length, out list))
                {
                    endIndex = i;
                    end = new PointD(list[0].X, list[0].Y);
                    return true;
                }
            }
            end = new PointD();
            endIndex = startIndex;
            return false;
        }

        private class ArrowSegment
        {
            public PointD Start;
            public PointD End;
        }

        private sealed class GraphicsContext
        {
            public Graphics graphics;
        }

        private sealed class PenContext
        {
            public Pen pen;
            public ArrowPathPainter.GraphicsContext context;

            /// <summary>
            /// Coordinates are truncated to int before drawing, so sub-pixel positions are dropped.
            /// </summary>
            internal void DrawSegment(ArrowPathPainter.ArrowSegment segment)
            {
                Point point = new Point((int)segment.Start.X, (int)segment.Start.Y);
                Point point2 = new Point((int)segment.End.X, (int)segment.End.Y);
                this.context.graphics.DrawLine(this.pen, point, point2);
            }
        }
    }
}
