/*
 * Measures the straight distance between two map positions: a plain click sets the start,
 * Control+click sets the end, and Render draws both points, the connecting line and a distance
 * label at the end point. Setting the end requires a valid start first; otherwise an error is
 * raised.
 */
using System;
using System.Text;
using Zennetia.SyraLor;
using System.Drawing;
using zalnetec.awm.Syralor;
using System.Windows.Forms;
using Rectangle = System.Drawing.Rectangle;

namespace zalnetec.awm.Maps.Tools
{
    public class MeasureDistanceTool : MapTool
    {
        private IMapHost map;
        private LatLon begin = LatLon.Empty;
        private LatLon end = LatLon.Empty;

        public MeasureDistanceTool(IMapHost map) : base("Entfernungen messen")
        {
            this.map = map;
            this.StartupHint = "Mit einem Klick den Anfangspunkt wählen, mit Strg + Klick den Endpunkt der Messung setzen";
            this.HelpPage = "Entfernungen messen";
        }

        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            this.begin = c;
        }

        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, System.Windows.Forms.Keys k)
        {
            if (IsKeyPressed(k, Keys.Control))
            {
                if (!this.begin.IsValid)
                    OnError(new Exception("Sie müssen zuerst einen Startmesspunkt wählen!"));
                else
                    this.end = c;
            }
            else
            {
                // Any other combination, such as Shift+click, only reports how to set the end
                // point.
                OnError("Verwenden Sie Strg + Klick zum Setzen des Endpunktes!");
            }
        }

        public override void Render(System.Drawing.Graphics g, RenderContext rc)
        {
            if (this.begin != LatLon.Empty)
            {
                var beginPoint = SyralorHelper.Convert(rc.Map, this.begin);
                // Each point is drawn as a 4x4 pixel dot, offset by 2 so it is centered on the
                // position.
                g.FillEllipse(Brushes.Black, new Rectangle(beginPoint.X - 2, beginPoint.Y - 2, 4, 4));

                // The line and label appear only once an end point exists.
                if (this.end != LatLon.Empty)
                {
                    var endPoint = SyralorHelper.Convert(rc.Map, this.end);
                    g.DrawLine(Pens.Black, beginPoint, endPoint);
                    g.FillEllipse(Brushes.Black, new Rectangle(endPoint.X - 2, endPoint.Y - 2, 4, 4));
                    // A new font is created and disposed on every render.
                    using (Font font = new Font("Arial", 10))
                        g.DrawString(GetDistanceString(), font, Brushes.Black, endPoint);
                }
            }
        }

        private string GetDistanceString()
        {
            double d = this.begin.QuickDistanceTo(this.end, DistanceUnit.Meters);
            // Rounded to whole meters before the unit is chosen: 2468.2 m becomes 2468 and, being
            // over 1000, shows as 2.47 km; exactly 1000 stays "1000 m".
            d = Math.Round(d, 0);

            // ToString uses the current culture, so the decimal separator in the km value follows
            // the user's settings.
            if (d > 1000)
                return "Entfernung: " + (Math.Round((d / 1000), 2)).ToString() + " km";
            else
                return "Entfernung: " + d.ToString() + " m";
        }
    }
}
