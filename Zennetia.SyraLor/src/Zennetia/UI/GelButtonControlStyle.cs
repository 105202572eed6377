/*
 * Paints a glossy rounded button in two passes. The first pass fills the rounded rectangle with a
 * vertical gradient between white and Background, whose direction depends on the status, and
 * outlines it in black. The second pass lays a translucent white rounded shape over roughly the
 * upper half to give a highlight.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zennetia.UI
{
    public class GelButtonControlStyle : ControlStyle
    {
        public Color Background = Color.Black;
        public Color Border = Color.Black;

        public int CornerRadius = 3;

        /// <summary>
        /// White at alpha 50 of 255. This brush is created once per instance and reused on every
        /// render.
        /// </summary>
        private SolidBrush highlightBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(50, 255, 255, 255));
        public override void RenderBox(System.Drawing.Graphics graphics, float x, float y, float width, float height, ControlStyleStatus ccs)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddArc(x, y, 2*CornerRadius, 2*CornerRadius, 180, 90);
                path.AddArc(x + width - 2*CornerRadius, y, 2*CornerRadius, 2*CornerRadius, 270, 90);
                path.AddArc(x + width - 2 * CornerRadius, y + height - 2 * CornerRadius, 2 * CornerRadius, 2 * CornerRadius, 0, 90);
                path.AddArc(x, y + height - 2 * CornerRadius, 2 * CornerRadius, 2 * CornerRadius, 90, 90);
                path.CloseFigure();

                LinearGradientBrush b;
                // In Normal status the gradient runs from white at the top to Background at the
                // bottom; any other status reverses it, so the button looks pressed.
                if (ccs == ControlStyleStatus.Normal)
                {
                    b = new LinearGradientBrush(new PointF(x, y), new PointF(x, y + height), Color.White, Background);
                }
                else
                {
                    b = new LinearGradientBrush(new PointF(x, y), new PointF(x, y + height), Background, Color.White);
                }

                graphics.FillPath(b, path);

                graphics.DrawPath(System.Drawing.Pens.Black, path);

                // The gradient brush is created on each call, so it is disposed here after both
                // fill and outline are done.
                b.Dispose();
            }

            using (GraphicsPath path = new GraphicsPath())
            {
                // The highlight starts 2 pixels below the top and 1 pixel in from the left, and
                // ends at half height. With height 30 and radius 3, the lower arcs sit at y+9, so
                // the shape spans y+2 to y+15.
                path.AddArc(x + 1, y + 2, 2*CornerRadius, 2*CornerRadius, 180, 90);
                path.AddArc(x + width - 2*CornerRadius, y + 2, 2*CornerRadius, 2*CornerRadius, 270, 90);
                path.AddArc(x + width - 2 * CornerRadius, y + height / 2 - 2 * CornerRadius, 2 * CornerRadius, 2 * CornerRadius, 0, 90);
                path.AddArc(x + 1, y + height / 2 - 2 * CornerRadius, 2 * CornerRadius, 2 * CornerRadius, 90, 90);
                path.CloseFigure();

                graphics.FillPath(highlightBrush, path);
            }
        }
    }
}
