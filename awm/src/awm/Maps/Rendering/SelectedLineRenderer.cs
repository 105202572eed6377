/*
 * Draws a highlighted polyline for a selected line object or a sequence of points with one shared
 * pen: semi-transparent red (alpha 200), 10 pixels wide, with round joins and start cap and an
 * arrowhead end cap that UseArrows switches. Both Render overloads convert geographic coordinates
 * to map pixels through SyralorHelper and draw them in a single DrawLines call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
    public class SelectedLineRenderer
    {
        private Pen pen;
        private bool useArrows = true;

        public SelectedLineRenderer()
        {
            pen = new Pen(new SolidBrush(Color.FromArgb(200, Color.Red)), 10);
            pen.LineJoin = LineJoin.Round;
            pen.EndCap = LineCap.ArrowAnchor; //fill arrow
            pen.StartCap = LineCap.Round;
        }

        /// <summary>
        /// Setting the flag changes the pen's end cap at once, so the next Render uses it; false
        /// gives a round end.
        /// </summary>
        public bool UseArrows
        {
            get { return useArrows; }
            set
            {
                useArrows = value;
                if (useArrows)
                    pen.EndCap = LineCap.ArrowAnchor;             //fill arrow
                else
                    pen.EndCap = LineCap. Round;
            }
        }

        public Color PenColor
        {
            get { return pen.Color; }
            set
            {
                // Setting Color replaces the alpha 200 default with the assigned colour's own
                // alpha.
                pen.Color = value;
            }

        }

        public float PenWidth
        {
            get { return pen.Width; }
            set { pen.Width = value; }
        }

        public void Render(Graphics g, RenderContext rc, LineObject line)
        {
            // A null line draws nothing; the second overload behaves the same for a null point
            // sequence.
            if (line != null)
            {
                var points = SyralorHelper.Convert(rc.Map, line.GetCoordinates());
                g.DrawLines(pen, points);
            }
        }
        public void Render(Graphics g, RenderContext rc, IEnumerable<PointBase> line)
        {
            if (line != null)
            {
                var points = SyralorHelper.Convert(rc.Map, line.GetCoordinates());
                g.DrawLines(pen, points);
            }
        }
    }
}
