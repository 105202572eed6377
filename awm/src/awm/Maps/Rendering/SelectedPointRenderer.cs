/*
 * Marks a selected point with a 3-pixel black ring of 20 pixel diameter around a 4-pixel filled
 * black dot, both centred on the point's map pixel; a null point draws nothing.
 */
using zalnetec.awm.Gis;
using System;
using System.Drawing;
using System.Text;
using Zennetia.SyraLor;
using zalnetec.awm.Syralor;

namespace zalnetec.awm.Maps.Rendering
{
    public class SelectedPointRenderer
    {
        private readonly Pen pen = new Pen(Brushes.Black, 3);

        public void Render(PointObject point, Graphics graphics, RenderContext rc)
        {
            if (point != null)
            {
                var gpos = point.Position;
                Point loc = SyralorHelper.Convert(rc.Map, gpos);

                // The offsets 10 and 2 are half the ring and dot sizes, which centres both on loc.
                graphics.DrawEllipse(pen, loc.X - 10, loc.Y - 10, 20, 20);
                graphics.FillEllipse(Brushes.Black, loc.X - 2, loc.Y - 2, 4, 4);
            }
        }
    }
}
