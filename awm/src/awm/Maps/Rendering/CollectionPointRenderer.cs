/*
 * Draws waste collection points onto a map with GDI+. Each point gets an icon chosen by its type,
 * plus an optional radius circle, region, pickup-point link, text block and heading arrow. The
 * list overload and RenderAdded/RenderDeleted all end in the single-point Render. That method
 * projects the position to pixels through rc.Map and takes size, colour and brush from the point's
 * type, falling back to 10 px and blue when the type is null. It then draws the layers in a fixed
 * order, so later layers sit on top. The toggles start from PrisatraLibraryConfiguration values,
 * and the pickup-line pen is rebuilt whenever that configuration raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Configuration;
using zalnetec.awm.Waste.CollectionPoints;
using Zennetia.SyraLor;
using zalnetec.awm.Syralor;

namespace zalnetec.awm.Maps.Rendering
{
    public class CollectionPointRenderer
    {
        /// <summary>
        /// Holds one SolidBrush per type colour, so repeated renders of the same type reuse a
        /// brush; GetRenderBrush adds entries on first use and nothing here removes them.
        /// </summary>
        private Dictionary<Color, Brush> brushes = new Dictionary<Color, Brush>();

        /// <summary>
        /// RenderInhabitants2 and RenderGroup are not taken from configuration and start false.
        /// </summary>
        public CollectionPointRenderer()
        {
            headingPen = new Pen(Brushes.Black);
            headingPen.Width = 1f;
            headingPen.EndCap = LineCap.ArrowAnchor;

            // Must run before any Render, because the pickup branch draws with pickupPointLinePen,
            // which only this call creates.
            UpdateInternalPalette();

            this.RenderHeadings = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderHeadings;
            this.RenderInhabitants = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderInhabitants;
            this.RenderPickupPoints = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderPickupPoints;
            this.RenderRadius = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderRadius;
            this.RenderRegions = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderRegions;
            this.RenderCollectionVatCount = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderCollectionVatCount;

            PrisatraLibraryConfiguration.Instance.CollectionPoints.PropertyChanged += Configuration_PropertyChanged;
        }

        public bool RenderInhabitants { get; set; }

        public bool RenderInhabitants2 { get; set; }
        public bool RenderHeadings { get; set; }
        public bool RenderPickupPoints { get; set; }

        public bool RenderRadius { get; set; }

        public bool RenderRegions { get; set; }
        public bool RenderCollectionVatCount { get; set; }

        /// <summary>
        /// Adds a "G=" line only when the point's Group is non-empty.
        /// </summary>
        public bool RenderGroup { get; set; }

        /// <summary>
        /// Gives the icon's edge length in pixels: the type's Size, or 10 when the point has no
        /// type. DrawText and RenderDuplicates use the same value so labels and rings line up with
        /// the icon.
        /// </summary>
        private int GetRenderSize(CollectionPoint point)
        {
            if (point.Type != null)
            {
                return point.Type.Size;
            }
            return 10;
        }

        /// <summary>
        /// The null-type fallback is blue, which matches the Brushes.Blue fallback in
        /// GetRenderBrush, so outline and fill agree for untyped points.
        /// </summary>
        private Color GetRenderColor(CollectionPoint point)
        {
            if (point.Type != null)
            {
                return point.Type.Color;
            }
            return System.Drawing.Color.Blue;
        }

        /// <summary>
        /// The cache is keyed by colour, so two types with the same colour share one brush. A null
        /// type yields the system blue brush instead of a cached one.
        /// </summary>
        private Brush GetRenderBrush(CollectionPoint point)
        {
            if (point.Type != null)
            {
                if (!brushes.ContainsKey(point.Type.Color))
                {
                    brushes.Add(point.Type.Color, new SolidBrush(point.Type.Color));
                }
                return brushes[point.Type.Color];
            }
            return Brushes.Blue;
        }



        /// <summary>
        /// Used only by the QuestionMark icon, which is also what every point without a type gets.
        /// </summary>
        Font questionMarkFont = new Font("Arial", 14f, FontStyle.Bold);



        /// <summary>
        /// Replaces the pickup-line pen with a new one built from the configured pickup brush and
        /// line thickness, instead of changing the existing pen.
        /// </summary>
        private void UpdateInternalPalette()
        {
            pickupPointLinePen = new Pen(PrisatraLibraryConfiguration.Instance.CollectionPoints.PickupPointRendering.Brush, PrisatraLibraryConfiguration.Instance.CollectionPoints.PickupPointLineThickness);
        }

        private void WaypointRendering_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateInternalPalette();
        }

        /// <summary>
        /// Any property change on the collection point configuration rebuilds the pickup pen. The
        /// toggle properties are not re-read here, so changed defaults only reach renderers built
        /// afterwards.
        /// </summary>
        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateInternalPalette();
        }

        /// <summary>
        /// Draws in layers: radius circle, region, pickup link, icon, text block, heading arrow.
        /// Every screen position comes from rc.Map.LatLontoXY, so the map's projection and zoom
        /// must already be set.
        /// </summary>
        public void Render(CollectionPoint point, Graphics graphics, RenderContext rc)
        {
            int x;
            int y = 0;
            LatLon renderPosition = point.Position;

            // A non-zero CoordinateRenderShift moves the drawn position that many metres along
            // heading 270 before projection. The pickup point and the region stay unshifted, while
            // the heading arrow starts from the shifted position.
            if (PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift != 0)
            {
                renderPosition = MathUtil.MoveAhead(renderPosition, 270, PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, DistanceUnit.Meters);
            }

            rc.Map.LatLontoXY(out x, out y, renderPosition);

            int size = this.GetRenderSize(point);
            Brush brush = this.GetRenderBrush(point);
            Color color = this.GetRenderColor(point);
            Pen pen = new Pen(this.GetRenderColor(point), 2f);
            // Region fill uses alpha 100 and radius fill uses alpha 30 of the type colour, so
            // underlying map content stays visible; blue becomes ARGB(30, 0, 0, 255) for the
            // radius.
            Color regionColor = Color.FromArgb(100, color);
            Color radiusColor = Color.FromArgb(30, color);
            Brush radiusBrush = new SolidBrush(radiusColor);

            if (this.RenderRadius && point.Radius > 0)
            {
                // Radius is in metres, and dividing by metres per pixel gives pixels: 50 m at 2
                // m/px gives 25 px, so the circle spans x-25 to x+25. The opaque outline is drawn
                // first and then the translucent fill.
                double radiusInPixels = point.Radius / rc.Map.PixelSizeMeters;
                graphics.DrawEllipse(pen, (float)(x - radiusInPixels), (float)(y - radiusInPixels), (float)(radiusInPixels * 2.0), (float)(radiusInPixels * 2.0));
                graphics.FillEllipse(radiusBrush, (float)(x - radiusInPixels), (float)(y - radiusInPixels), (float)(radiusInPixels * 2.0), (float)(radiusInPixels * 2.0));
            }

            if (this.RenderRegions && point.Region != null)
            {
                // The region's Color is overwritten on each render, so it always shows the type
                // colour at alpha 100.
                point.Region.Color = regionColor;
                this.regionRenderer.Render(point.Region, graphics, rc);
            }

            // Joins the icon centre to the pickup point with a line and centres a disc of the
            // configured size on the pickup point; with size 8 and pickupX 100 the disc starts at
            // 96.
            if (this.RenderPickupPoints && point.PickupPoint.IsReallyValid())
            {
                int pickupX;
                int pickupY = 0;
                rc.Map.LatLontoXY(out pickupX, out pickupY, point.PickupPoint);
                graphics.DrawLine(this.pickupPointLinePen, x, y, pickupX, pickupY);
                graphics.FillEllipse(PrisatraLibraryConfiguration.Instance.CollectionPoints.PickupPointRendering.Brush, (int)(pickupX - PrisatraLibraryConfiguration.Instance.CollectionPoints.PickupPointRendering.Size / 2.0), (int)(pickupY - PrisatraLibraryConfiguration.Instance.CollectionPoints.PickupPointRendering.Size / 2.0), PrisatraLibraryConfiguration.Instance.CollectionPoints.PickupPointRendering.Size, PrisatraLibraryConfiguration.Instance.CollectionPoints.PickupPointRendering.Size);
            }

            // Drawn after radius, region and pickup line so the icon covers their start at the
            // centre.
            this.RenderCollectionPointIcon(point, graphics, x, y, size, brush, pen);

            // Lines are collected here and drawn as one string beside the icon; when no toggle
            // adds a line, no text is drawn.
            StringBuilder stringBuilder = new StringBuilder();
            // With both inhabitant toggles on, one line shows both values through
            // ToInvariantString(1). With only one on, that value uses default formatting.
            if (this.RenderInhabitants && this.RenderInhabitants2)
            {
                stringBuilder.AppendFormat("EW: {0} / {1}\r\n", point.Inhabitants.ToInvariantString(1), point.Inhabitants2.ToInvariantString(1));
            }
            else if (this.RenderInhabitants)
            {
                stringBuilder.AppendLine(string.Format("EW: {0}", point.Inhabitants));
            }
            else if (this.RenderInhabitants2)
            {
                stringBuilder.AppendLine(string.Format("EW: {0} [NWS]", point.Inhabitants2));
            }

            if (this.RenderCollectionVatCount)
            {
                // Reads point.Vats.Count, so Vats must be set whenever this toggle is on.
                stringBuilder.AppendLine(string.Format("{0} Behälter", point.Vats.Count));
            }

            if (this.RenderGroup && !string.IsNullOrEmpty(point.Group))
            {
                stringBuilder.AppendLine(string.Format("G={0}", point.Group));
            }

            if (stringBuilder.Length > 0)
            {
                this.DrawText(x, y, point, stringBuilder.ToString(), graphics, rc);
            }

            // The arrow end is ten pixels' worth of metres ahead along point.Heading, so it stays
            // about 10 px long at any zoom; at 3 m/px it moves 30 m. Both ends are lifted by size
            // pixels and shifted left by headingXshift, so the arrow starts above the icon.
            if (this.RenderHeadings)
            {
                LatLon p = MathUtil.MoveAhead(renderPosition, point.Heading, rc.Map.PixelSizeMeters * 10.0, DistanceUnit.Meters);
                int headingX = 0;
                int headingY = 0;
                rc.Map.LatLontoXY(out headingX, out headingY, p);
                graphics.DrawLine(headingPen, x - headingXshift, y - size, headingX - headingXshift, headingY - size);
            }

        }

        /// <summary>
        /// Draws the icon centred on (x, y) inside a size-by-size box; a null type falls back to
        /// QuestionMark. Outline variants use pen, filled squares and circles use brush, and filled
        /// triangles and diamonds use pen.Brush. An icon value without a case throws
        /// NotSupportedException, which ends the calling Render.
        /// </summary>
        public void RenderCollectionPointIcon(CollectionPoint point, Graphics graphics, int x, int y, int size, Brush brush, Pen pen)
        {
            CollectionPointTypeIcon icon = CollectionPointTypeIcon.QuestionMark;
            if (point.Type != null)
            {
                icon = point.Type.Icon;
            }

            switch (icon)
            {
                case CollectionPointTypeIcon.Square:
                    {
                        // Dividing by 2.0 keeps half pixels here: size 7 at x 50 gives a left edge
                        // of 46.5, while the int-cast cases below would use 46.
                        graphics.DrawRectangle(pen, (float)(x - size / 2.0), (float)(y - size / 2.0), (float)size, (float)size);
                        break;
                    }
                case CollectionPointTypeIcon.SquareFilled:
                    {
                        graphics.FillRectangle(brush, (float)(x - size / 2.0), (float)(y - size / 2.0), (float)size, (float)size);
                        break;
                    }
                case CollectionPointTypeIcon.Circle:
                    {
                        graphics.FillEllipse(brush, (int)(x - size / 2.0), (int)(y - size / 2.0), (int)size, (int)size);
                        break;
                    }
                case CollectionPointTypeIcon.Triangle:
                    {
                        // The apex points up with the base on y + size/2; size 10 at (50, 50)
                        // gives base corners (45, 55) and (55, 55) and apex (50, 45).
                        Point bottomLeft = new Point((int)(x - size / 2.0), (int)(y + size / 2.0));
                        Point bottomRight = new Point((int)(x + size / 2.0), (int)(y + size / 2.0));
                        Point top = new Point(x, (int)(y - size / 2.0));
                        GraphicsPath path = new GraphicsPath();
                        path.AddLine(bottomLeft, bottomRight);
                        path.AddLine(bottomRight, top);
                        path.AddLine(bottomLeft, top);
                        graphics.DrawPath(pen, path);
                        break;
                    }
                case CollectionPointTypeIcon.TriangleFilled:
                    {
                        Point bottomLeft = new Point((int)(x - size / 2.0), (int)(y + size / 2.0));
                        Point bottomRight = new Point((int)(x + size / 2.0), (int)(y + size / 2.0));
                        Point top = new Point(x, (int)(y - size / 2.0));
                        GraphicsPath path = new GraphicsPath();
                        path.AddLine(bottomLeft, bottomRight);
                        path.AddLine(bottomRight, top);
                        path.AddLine(bottomLeft, top);
                        graphics.FillPath(pen.Brush, path);
                        break;
                    }
                case CollectionPointTypeIcon.Cross:
                    {
                        Point topLeft = new Point((int)(x - size / 2.0), (int)(y - size / 2.0));
                        Point bottomRight = new Point((int)(x + size / 2.0), (int)(y + size / 2.0));
                        Point bottomLeft = new Point((int)(x - size / 2.0), (int)(y + size / 2.0));
                        Point topRight = new Point((int)(x + size / 2.0), (int)(y - size / 2.0));
                        graphics.DrawLine(pen, topLeft, bottomRight);
                        graphics.DrawLine(pen, bottomLeft, topRight);
                        break;
                    }
                case CollectionPointTypeIcon.Ring:
                    {
                        graphics.DrawEllipse(pen, (int)(x - size / 2.0), (int)(y - size / 2.0), size, size);
                        break;
                    }
                case CollectionPointTypeIcon.Chequer:
                    {
                        // A diamond whose four corners sit at the midpoints of the box edges.
                        Point left = new Point((int)(x - size / 2.0), (y));
                        Point right = new Point((int)(x + size / 2.0), y);
                        Point top = new Point(x, (int)(y - size / 2.0));
                        Point bottom = new Point(x, (int)(y + size / 2.0));
                        GraphicsPath path = new GraphicsPath();
                        path.AddLine(left, top);
                        path.AddLine(top, right);
                        path.AddLine(right, bottom);
                        path.AddLine(bottom, left);
                        graphics.DrawPath(pen, path);
                        break;
                    }
                case CollectionPointTypeIcon.ChequerFilled:
                    {
                        Point left = new Point((int)(x - size / 2.0), (y));
                        Point right = new Point((int)(x + size / 2.0), y);
                        Point top = new Point(x, (int)(y - size / 2.0));
                        Point bottom = new Point(x, (int)(y + size / 2.0));
                        GraphicsPath path = new GraphicsPath();
                        path.AddLine(left, top);
                        path.AddLine(top, right);
                        path.AddLine(right, bottom);
                        path.AddLine(bottom, left);
                        graphics.FillPath(pen.Brush, path);
                        break;
                    }
                case CollectionPointTypeIcon.QuestionMark:
                    {
                        // The glyph's top-left is placed at the box corner, so the 14-pt character
                        // is not centred on the point and can extend past the box.
                        graphics.DrawString("?", questionMarkFont, pen.Brush, (float)(int)(x - size / 2.0), (float)(int)(y - size / 2.0));
                        break;
                    }
                case CollectionPointTypeIcon.TriangleTop:
                    {
                        // The same triangle mirrored, with the apex pointing down at y + size/2.
                        Point topLeft = new Point((int)(x - size / 2.0), (int)(y - size / 2.0));
                        Point topRight = new Point((int)(x + size / 2.0), (int)(y - size / 2.0));
                        Point bottom = new Point(x, (int)(y + size / 2.0));
                        GraphicsPath path = new GraphicsPath();
                        path.AddLine(topLeft, topRight);
                        path.AddLine(topRight, bottom);
                        path.AddLine(topLeft, bottom);
                        graphics.DrawPath(pen, path);
                        break;
                    }
                case CollectionPointTypeIcon.TriangleTopFilled:
                    {
                        Point topLeft = new Point((int)(x - size / 2.0), (int)(y - size / 2.0));
                        Point topRight = new Point((int)(x + size / 2.0), (int)(y - size / 2.0));
                        Point bottom = new Point(x, (int)(y + size / 2.0));
                        GraphicsPath path = new GraphicsPath();
                        path.AddLine(topLeft, topRight);
                        path.AddLine(topRight, bottom);
                        path.AddLine(topLeft, bottom);
                        graphics.FillPath(pen.Brush, path);
                        break;
                    }
                default:
                    throw new NotSupportedException("Der Sammelstellentyp hat kein gültiges Symbol zur Darstellung auf der Karte");
            }
        }

        private void DrawText(int x, int y, CollectionPoint point, string text, Graphics graphics, RenderContext rc)
        {
            // Right-aligns the text so it ends at the icon's left edge, with its top size pixels
            // above centre; size 10, x 200 and text width 60 give a left edge of 200 - 60 - 5 =
            // 135.
            int size = this.GetRenderSize(point);
            int halfSize = (int)(size / 2.0);
            int textWidth = (int)graphics.MeasureString(text, this.font).Width;
            graphics.DrawString(text, this.font, Brushes.Gray, (float)(x - textWidth - halfSize), (float)(y - size));
        }

        /// <summary>
        /// Added and deleted points draw exactly like Render, with no distinct marking.
        /// </summary>
        public void RenderAdded(CollectionPoint p, Graphics graphics, RenderContext rc)
        {
            this.Render(p, graphics, rc);
        }

        public void RenderDeleted(CollectionPoint p, Graphics graphics, RenderContext rc)
        {
            this.Render(p, graphics, rc);
        }

        /// <summary>
        /// Points are drawn in enumeration order, so later points paint over earlier ones.
        /// </summary>
        public void Render(IEnumerable<CollectionPoint> points, Graphics graphics, RenderContext rc)
        {
            foreach (CollectionPoint current in points)
            {
                this.Render(current, graphics, rc);
            }
        }

        /// <summary>
        /// Bold 10-pt sans-serif font for the text block; DrawText also measures with it.
        /// </summary>
        private Font font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);

        private RegionRenderer regionRenderer = new RegionRenderer();

        private int headingYshift = 16;

        /// <summary>
        /// Subtracted from both heading-arrow ends; nothing in this class assigns it, so it stays
        /// 0.
        /// </summary>
        private int headingXshift;

        private Pen headingPen;

        private Pen pickupPointLinePen;

        private SolidBrush rightSideRegionRadiusBrush;

        private SolidBrush bothSidesRegionRadiusBrush;
        private readonly SelectedPointRenderer selectedRenderer = new SelectedPointRenderer();

        #region Selection und Duplicates

        /// <summary>
        /// Delegates the whole drawing to the shared SelectedPointRenderer.
        /// </summary>
        public void RenderSelected(CollectionPoint point, Graphics graphics, RenderContext rc)
        {
            this.selectedRenderer.Render(point, graphics, rc);
        }

        /// <summary>
        /// Draws a filled disc in the type colour inside a ring 1.6 times the icon size, blue when
        /// isSelected and red otherwise; size 10 gives a 16 px ring. It projects the unshifted
        /// Position, so a non-zero CoordinateRenderShift places this marker apart from the icon
        /// drawn by Render.
        /// </summary>
        public void RenderDuplicates(CollectionPoint point, Graphics graphics, RenderContext rc, bool isSelected = false)
        {
            int size = GetRenderSize(point);
            int lockImageSize = (int)(size * 1.6);
            int x;
            int y = 0;
            rc.Map.LatLontoXY(out x, out y, point.Position);

            graphics.FillEllipse(GetRenderBrush(point), (int)(x - (size / 2.0)), (int)(y - (size / 2.0)), size, size);

            Pen pen;
            if (isSelected)
                pen = new Pen(Brushes.Blue, 2);
            else
                pen = new Pen(Brushes.Red, 2);

            graphics.DrawEllipse(pen, (int)(x - (lockImageSize / 2.0)), (int)(y - (lockImageSize / 2.0)), lockImageSize, lockImageSize);
        }

        #endregion

    }
}
