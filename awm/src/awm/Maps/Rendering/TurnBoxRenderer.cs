/*
 * Draws a navigation turn indicator: a 100×100 navy square centred vertically near the map's right
 * edge, a white 15-pixel arrow for a left turn, right turn or U-turn according to TurnType, and
 * the distance to the next turn at the bottom of the square. The caller sets both properties
 * before Render.
 */
using System.Drawing;
using Zennetia.SyraLor;
using zalnetec.awm.Syralor;
using zalnetec.awm.Transport;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Maps.Rendering
{
    public class TurnBoxRenderer
    {
        private Size RenderSize = new Size(100, 100);
        private Font font = new Font("Arial", 15, FontStyle.Bold);
        private Pen  turnPen = new Pen(Brushes.White) { Width = 15, EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor };

        public PointBaseType TurnType { get; set; }

        public double DistanceToNextTurn { get; set; }


        public void Render(Graphics graphics, RenderContext rc)
        {
            // Example: a 800×600 map gives centre x = (int)(800 - 20 - 50) = 730 and y = 300, so
            // the square spans 680 to 780 across and 250 to 350 down, 20 pixels in from the right
            // edge.
            Point center = new Point((int)(rc.Map.Size.Width - 20 - RenderSize.Width / 2.0), (int)(rc.Map.Size.Height / 2.0));
            graphics.FillRectangle(Brushes.Navy, (float)(center.X - RenderSize.Width / 2.0), (float)(center.Y - RenderSize.Height / 2.0), (float)RenderSize.Width, (float)RenderSize.Height);

            switch (TurnType)
            {
                case PointBaseType.LINKSABBIEGEN:
                    RenderLeftTurn(center, graphics, rc);
                    break;
                case PointBaseType.RECHTSABBIEGEN:
                    RenderRightTurn(center, graphics, rc);
                    break;
                case PointBaseType.WENDEN:
                    RenderUTurn(center, graphics, rc);
                    break;
                default:
                    // For any other TurnType the navy square stays empty and the distance text is
                    // skipped too.
                    return;
            }

            string distanceStr = "0m";
            // Distances of 1000 m or more are divided by 1000 and shown as km with
            // ToInvariantString(2); smaller ones are shown in whole meters with
            // ToInvariantString(0).
            if (DistanceToNextTurn >= 1000)
            {
                distanceStr = (DistanceToNextTurn / 1000.0).ToInvariantString(2) + " km";
            }
            else
            {
                distanceStr = DistanceToNextTurn.ToInvariantString(0) + " m";
            }
            var length = graphics.MeasureString(distanceStr, font);

            // The text is centred horizontally on the box and its bottom sits on the box's lower
            // edge.
            graphics.DrawString(distanceStr, font, Brushes.White, (float)(center.X - length.Width / 2.0), (float)(center.Y + RenderSize.Height / 2.0 - length.Height));
        }

        /// <summary>
        /// Runs up from below right of centre, then left, so the pen's arrow end cap points left at
        /// the last point.
        /// </summary>
        private void RenderLeftTurn(Point center, Graphics graphics, RenderContext rc)
        {
            graphics.DrawLines(turnPen, new Point[]{
               new Point(center.X + 20, center.Y + 15),
               new Point(center.X + 20, center.Y - 25),
               new Point(center.X - 30, center.Y - 25)
            });
        }

        /// <summary>
        /// Mirrors the left turn: up from below left of centre, then right, ending in an arrow
        /// pointing right.
        /// </summary>
        private void RenderRightTurn(Point center, Graphics graphics, RenderContext rc)
        {
            graphics.DrawLines(turnPen, new Point[]{
               new Point(center.X - 20, center.Y + 15),
               new Point(center.X - 20, center.Y - 25),
               new Point(center.X + 30, center.Y - 25)
            });
        }

        /// <summary>
        /// Up, across and back down in a U, so the arrowhead at the last point points down on the
        /// right side.
        /// </summary>
        private void RenderUTurn(Point center, Graphics graphics, RenderContext rc)
        {
            graphics.DrawLines(turnPen, new Point[]{
               new Point(center.X - 20, center.Y + 15),
               new Point(center.X - 20, center.Y - 25),
               new Point(center.X + 20, center.Y - 25),
               new Point(center.X + 20, center.Y + 15)
            });
        }


        /// <summary>
        /// Returns the shared default render mode from SyralorHelper.
        /// </summary>
        public Zennetia.SyraLor.RenderMode RequiredRendermodes
        {
            get
            {
                return SyralorHelper.DefaultRenderMode;
            }
        }
    }
}
