/*
 * Marks a traced position with a dashed 3-pixel blue ring of 30 pixel diameter and an 8-pixel
 * filled blue centre dot; positions whose IsValid is false are skipped.
 */
using System.Drawing;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
    public class TracingPointRenderer
    {
        private Pen blueLinePen;
        private Font nameFont;

        public TracingPointRenderer()
        {
            blueLinePen = new Pen(Brushes.Blue, 3);
            blueLinePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            nameFont = new Font("Arial", 14, FontStyle.Bold);
        }

        public void Render(Graphics graphics, LatLon position, RenderContext rc)
        {
            if (position.IsValid)
            {
                int mouseX;
                int mouseY;
                rc.Map.LatLontoXY(out mouseX, out mouseY, position);
                // The offsets 15 and 4 are half the ring and dot sizes, centring both on the
                // position's pixel.
                graphics.DrawEllipse(blueLinePen, mouseX - 15, mouseY - 15, 30, 30);
                graphics.FillEllipse(Brushes.Blue, mouseX - 4, mouseY - 4, 8, 8);
            }
        }
    }
}
