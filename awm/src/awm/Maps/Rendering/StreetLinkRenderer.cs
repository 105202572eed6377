/*
 * Draws a street link as a 12-pixel semi-transparent grey polyline, converting each lat/lon point
 * to map pixels and choosing arrow caps from the link's DIR_TRAVEL flag. Any exception during
 * drawing is logged and not rethrown, so the caller's rendering goes on.
 */
using Zalnetec.Library.Logging;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
    public class StreetLinkRenderer
    {
        private Pen pen;

        public StreetLinkRenderer()
        {
            pen = new Pen(new SolidBrush(Color.FromArgb(200, Color.Gray)), 12);
        }

        public void Render(StreetLink link, Graphics graphics, RenderContext rc)
        {
            try
            {
                int x;
                int y;

                // One pixel point per link point, in the link's own order, which sets which end is
                // the start and which the end for the caps below.
                Point[] pts = new Point[link.Points.Length];
                for (int i = 0; i < link.Points.Length; i++)
                {
                    rc.Map.LatLontoXY(out x, out y, link.Points[i]);
                    pts[i] = new Point(x, y);
                }

                // 'B' puts arrows on both ends, 'F' only at the last point and 'T' only at the
                // first point. For any other value the caps are left as they are, which on this
                // shared pen means the previous call's caps or the pen defaults.
                if (link.Flags.DIR_TRAVEL == 'B')
                {
                    pen.StartCap = LineCap.ArrowAnchor;
                    pen.EndCap = LineCap.ArrowAnchor;
                }
                else if (link.Flags.DIR_TRAVEL == 'F')
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.ArrowAnchor;
                }
                else if (link.Flags.DIR_TRAVEL == 'T')
                {
                    pen.StartCap = LineCap.ArrowAnchor;
                    pen.EndCap = LineCap.Round;
                }

                graphics.DrawLines(pen, pts);
            }
            catch (Exception e)
            {
                // Errors are only logged; the link is then skipped for this draw.
                this.GetLogger().Error(e);
            }
        }

    }
}
