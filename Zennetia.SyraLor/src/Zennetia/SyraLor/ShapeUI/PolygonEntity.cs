/*
 * Holds one editable polygon on a map layer, and draws, validates and hit-tests it. Every vertex
 * edit goes through ModifyPoints, which takes the outer ring without its closing point, applies
 * the change, re-closes the ring when it has three or more points and assigns a new one-ring
 * polygon through the Polygon setter. The setter refreshes BoundingBox and reports the previous
 * box to ShapeChanged. editVertex is the selected vertex, and rendering converts each LatLon to
 * pixels through the layer's map.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Geometry;
using Zennetia.SyraLor.Indexes;
using Zennetia.SyraLor.ShapeUI.State;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zennetia.SyraLor.ShapeUI {
    using Polygon = Zennetia.SyraLor.Geometry.Polygon;
    using Rectangle = System.Drawing.Rectangle;

    /// <summary>
    /// Entity containing a polygon shape.
    /// </summary>
    public class PolygonEntity : ShapeEntity {

        private Polygon m_polygon;
        /// <summary>
        /// Index into the open point list (without the closing point) of the vertex being edited;
        /// -1 means no vertex is selected.
        /// </summary>
        private int editVertex;

        public PolygonEntity(ShapeLayer layer, Polygon geometry) : base(layer)
        {
            Polygon = geometry;
            editVertex = -1;
        }

        public Polygon Polygon
        {
            get
            {
                return m_polygon;
            }

            set
            {
                m_polygon = value;
                // Read before BoundingBox is replaced, so that ShapeChanged receives the extent
                // the shape had before this assignment.
                RTreeRect old = BoundingBox;
                BoundingBox = new RTreeRect(m_polygon.BoundingBox);
                this.ShapeChanged(old, ReferenceEquals(m_polygon, value) ? true : false);
            }
        }

        /// <summary>
        /// Returns a fresh copy of the outer ring, so the delegate in ModifyPoints never changes
        /// the stored polygon. Example: ring A,B,C,A yields A,B,C. A two-point ring comes back
        /// unchanged because the trim needs more than two points.
        /// </summary>
        public List<LatLon> GetPoints()
        {
            LatLon[] points = Polygon.OuterRing.Points.Points;
            if (points == null)
            {
                return new List<LatLon>();
            }
            int ptCount = points.Length;

            // Polygons may have a coincident start and end point, which is correct,
            // but we remove it to avoid confusing users.
            if (ptCount > 2 && points[0] == points[ptCount - 1])
            {
                ptCount--;
            }

            // The capacity leaves room for one added vertex plus the closing point that
            // ModifyPoints appends.
            List<LatLon> linkedList = new List<LatLon>(ptCount + 2);
            for (int i = 0; i < ptCount; i++)
            {
                linkedList.Add(points[i]);
            }

            return linkedList;
        }

		public override Boolean ValidateShape()
		{
			// A shape counts as valid only when its outer ring reports IsLoop.
			if (Polygon.OuterRing.Points.IsLoop == true)
				return true;
			return false;
		}

        public void DeleteVertex()
        {
            if (editVertex > -1)
            {
                // The overload moves the selection to the previous vertex; deleting vertex 0
                // leaves -1, no selection.
                DeleteVertex(editVertex);
            }
        }

        /// <summary>
        /// idx counts positions in the open list; an out-of-range value throws from RemoveAt before
        /// the polygon is replaced.
        /// </summary>
        public void DeleteVertex(int idx)
        {
            ModifyPoints((points) =>
            {
                points.RemoveAt(idx);
            });

            if (idx == editVertex)
            {
                editVertex--;
            }
        }

        public int InsertVertex(int idx, LatLon location)
        {
            ModifyPoints((points) =>
            {
                // Later vertices shift up by one; an idx equal to the point count appends.
                points.Insert(idx, location);
            });

            editVertex = idx;
            return idx;
        }

        public int AddVertex(LatLon location)
        {
            LatLon newLocation = location;
            int vtxIdx = -1;

            // vtxIdx is set inside the delegate, which ModifyPoints runs before returning. It
            // gives the index of the new last vertex before the ring is re-closed.
            ModifyPoints((points) =>
            {
                points.Add(newLocation);
                vtxIdx = points.Count - 1;
            });

            editVertex = vtxIdx;
            return vtxIdx;
        }


        public void MoveVertex(int idx, LatLon location)
        {
            ModifyPoints((points) =>
            {
                points[idx] = location;
            });

            editVertex = idx;
        }


        /// <summary>
        /// Example: triangle A,B,C,A opens to A,B,C, an added D gives A,B,C,D, and closing stores
        /// A,B,C,D,A. With fewer than three points the ring stays open, and Render draws it as a
        /// line or a dot. Only the outer ring is rebuilt, so the new polygon has no inner rings.
        /// </summary>
        protected void ModifyPoints(Action<List<LatLon>> pointsDel)
        {
            List<LatLon> linkedList = GetPoints();

            pointsDel(linkedList);

            if (linkedList.Count >= 3)
            {
                // Close the polygon by joining the end points.
                linkedList.Add(linkedList[0]);
            }

            Polygon = new Polygon(new LineString[] { new LineString(linkedList.ToArray()) });
        }


        public override double GetArea()
        {
            return Polygon.QuickArea();
        }
        public override void Render(Graphics graphics, RenderContext rc)
        {
            Point[] points = GetRenderPoints();
            GraphicsPath path = new GraphicsPath(FillMode.Alternate);

            // A closed ring repeats its first point, so four render points is the smallest closed
            // triangle. Alternate fill leaves areas covered again by an inner ring unfilled, which
            // draws them as holes.
            if (points.Length >= 4)
            {
                path.AddPolygon(points);
                graphics.DrawPolygon(Outline, points);

                foreach (Polygon.Ring ring in Polygon.InnerRings)
                {
                    Point[] ringPts = GetRenderPoints(ring);
                    graphics.DrawPolygon(Outline, ringPts);
                    path.AddPolygon(ringPts);
                }
                graphics.FillPath(Fill, path);
            }
            else if (points.Length >= 2)
            {
                // Handle lines specially.
                graphics.DrawLines(Outline, points);
            }
            else if (points.Length == 1)
            {
                // Handle points specially.
                using (Brush brush = new SolidBrush(Outline.Color))
                {
                    // The dot's diameter equals the pen width and it is centred on the point; the
                    // brush is disposed after use.
                    RectangleF ellipseRect = new RectangleF(
                        points[0].X - Outline.Width / 2.0f,
                        points[0].Y - Outline.Width / 2.0f,
                        Outline.Width,
                        Outline.Width);
                    graphics.FillEllipse(brush, ellipseRect);
                }
            }

        }


        /// <summary>
        /// Render the vertex at selected index to graphics context.  Called during editing.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="rc"></param>
        /// <param name="idx"></param>
        public void RenderVertex(Graphics graphics, RenderContext rc, int idx)
        {
            Point point = GetRenderPoints()[idx];
            // A 9 by 9 box offset by 4 is centred on the vertex pixel. idx indexes render points,
            // which include the closing point.
            Rectangle box = new Rectangle(point.X - 4, point.Y - 4, 9, 9);

            graphics.FillEllipse(PolygonEditState.HighlightFill, box);
            graphics.DrawEllipse(PolygonEditState.HighlightOutline, box);
        }

        /// <summary>
        /// Render the edge given by the index (idx, idx+1) to graphics context.  Called during editing.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="rc"></param>
        /// <param name="idx"></param>
        public void RenderEdge(Graphics graphics, RenderContext rc, int idx)
        {
            Point point1 = GetRenderPoints()[idx];
            // The modulo wraps the last index back to 0.
            Point point2 = GetRenderPoints()[(idx + 1) % GetRenderPoints().Length];

            graphics.DrawLine(PolygonEditState.HighlightOutline, point1, point2);
        }

        private Point[] GetRenderPoints()
        {
            // Converts on every call; no screen positions are cached.
            return Array.ConvertAll<LatLon, Point>(Polygon.OuterRing.Points.Points, ConvertGPSTORenderCoord);
        }

        private Point[] GetRenderPoints(Polygon.Ring ring)
        {
            return Array.ConvertAll<LatLon, Point>(ring.Points.Points, ConvertGPSTORenderCoord);
        }

        private Point ConvertGPSTORenderCoord(LatLon coord)
        {
            int renderX, renderY;
            m_layer.Map.LatLontoXY(out renderX, out renderY, coord);
            return new Point(renderX, renderY);
        }

        public override ShapeUI.State.IState BeginEditing()
        {
            return new PolygonEditState(m_layer, this);
        }

        public override Boolean HitTest(LatLon loc)
        {
            if (Polygon.Contains(loc) == true)
            {
                return true;
            }

            return false;
        }
    }
}
