/*
 * Draws a rounded rectangle filled with a brush and outlined with a pen. The status argument does
 * not change the result.
 */
using System.Drawing.Drawing2D;

namespace Zennetia.UI
{
    public class FlatRoundControlStyle : ControlStyle
    {
        public System.Drawing.Brush Background = System.Drawing.Brushes.White;
        /// <summary>
        /// Each instance owns this pen, and RenderBox does not dispose it.
        /// </summary>
        public System.Drawing.Pen BorderPen = new System.Drawing.Pen(System.Drawing.Color.Gray, 2);
        public int CornerRadius = 6;

        public override void RenderBox(System.Drawing.Graphics graphics, float x, float y, float width, float height, ControlStyleStatus ccs)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                // Four quarter arcs go clockwise, starting at the top-left corner, each in a
                // square of side 2×CornerRadius. With x=0, y=0, width=100, height=40 and radius 6,
                // the squares sit at (0,0), (88,0), (88,28) and (0,28), and CloseFigure joins the
                // last arc back to the first.
                path.AddArc(x, y, 2*CornerRadius, 2*CornerRadius, 180, 90);
                path.AddArc(x + width - 2*CornerRadius, y, 2*CornerRadius, 2*CornerRadius, 270, 90);
                path.AddArc(x + width - 2 * CornerRadius, y + height - 2 * CornerRadius, 2 * CornerRadius, 2 * CornerRadius, 0, 90);
                path.AddArc(x, y + height - 2 * CornerRadius, 2 * CornerRadius, 2 * CornerRadius, 90, 90);
                path.CloseFigure();
                // Filling before drawing keeps the 2-pixel border on top of the fill.
                graphics.FillPath(Background, path);

                graphics.DrawPath(BorderPen, path);
            }
        }
    }
}
