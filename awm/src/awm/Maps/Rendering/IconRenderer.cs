/*
 * Draws small turn-instruction and info symbols at pixel positions on a Graphics. The three turn
 * methods share one pattern: move the origin to (x, y), rotate by heading minus 180, draw a
 * 16-pixel box and its glyph around (0, 0), then undo rotation and translation in reverse order. A
 * NaN heading leaves the transform untouched. Exceptions in the turn methods are logged rather
 * than thrown, while DrawInfo has no such guard.
 */
using System;
using System.Drawing;
using Zalnetec.Library.Logging;

namespace zalnetec.awm.Maps.Rendering
{
    public static class IconRenderer
    {
        static Pen turnPen = new Pen(Brushes.Blue, 2f);
        static Font font = new Font("Arial", 9f, FontStyle.Bold);

        public static void DrawLeftTurn(int x, int y, double heading, Graphics g)
        {
            try
            {
                // Subtracting 180 means heading 180 draws the symbol unrotated; heading 90 rotates
                // it by -90 degrees.
                var angle = heading - 180;

                if (!double.IsNaN(heading))
                {
                    g.TranslateTransform(x, y);
                    g.RotateTransform((float)angle);
                }

                g.FillRectangle(Brushes.White, -8, -8, 16, 16);
                g.DrawRectangle(Pens.Blue, -8, -8, 16, 16);

                // A stem up the right side, a bar to the left and a filled triangle whose tip is
                // at x = -6 together form an arrow turning left.
                g.DrawLine(turnPen, 3, 5, 3, -2);
                g.DrawLine(turnPen, 3, -2, -3, -2);
                g.FillPolygon(turnPen.Brush, new[] { new Point(-6, -2), new Point(-2, -6), new Point(-2, 3) });

                if (!double.IsNaN(heading))
                {
                    // Undoing the rotation before the translation, the reverse of the setup order,
                    // restores the caller's transform.
                    g.RotateTransform((float)(-angle));
                    g.TranslateTransform(-x, -y);
                }
            }
            catch (Exception ex)
            {
                Log4NetExtensions.GetLogger(typeof(IconRenderer)).Error(ex);
            }
        }

        public static void DrawRightTurn(int x, int y, double heading, Graphics g)
        {
            try
            {
                var angle = heading - 180;

                if (!double.IsNaN(heading))
                {
                    g.TranslateTransform(x, y);
                    g.RotateTransform((float)angle);
                }

                g.FillRectangle(Brushes.White, -8, -8, 16, 16);
                g.DrawRectangle(Pens.Blue, -8, -8, 16, 16);

                // Mirror image of the left-turn arrow, with the triangle tip at x = +6.
                g.DrawLine(turnPen, -3, 5, -3, -2);
                g.DrawLine(turnPen, -3, -2, 3, -2);
                g.FillPolygon(turnPen.Brush, new[] { new Point(6, -2), new Point(2, -6), new Point(2, 3) });

                if (!double.IsNaN(heading))
                {
                    g.RotateTransform((float)(-angle));
                    g.TranslateTransform(-x, -y);
                }
            }
            catch (Exception ex)
            {
                Log4NetExtensions.GetLogger(typeof(IconRenderer)).Error(ex);
            }
        }

        public static void DrawUturn(int x, int y, double heading, Graphics g)
        {
            try
            {
                var angle = heading - 180;

                if (!double.IsNaN(heading))
                {
                    g.TranslateTransform(x, y);
                    g.RotateTransform((float)angle);
                }

                g.FillRectangle(Brushes.White, -8, -8, 16, 16);
                g.DrawRectangle(Pens.Blue, -8, -8, 16, 16);

                var uChar = '∩';
                string u = uChar.ToString();

                // Measuring the glyph lets it be centred on the origin by offsetting half its
                // width and height.
                var size = g.MeasureString(u, font);
                g.DrawString(u, font, Brushes.Blue, -(float)(size.Width / 2), -(float)(size.Height / 2));

                if (!double.IsNaN(heading))
                {
                    g.RotateTransform((float)(-angle));
                    g.TranslateTransform(-x, -y);
                }
            }
            catch (Exception ex)
            {
                Log4NetExtensions.GetLogger(typeof(IconRenderer)).Error(ex);
            }
        }

        /// <summary>
        /// Draws an orange 20 px disc centred on (x, y) with a white letter offset by hand to sit
        /// inside it, without any rotation.
        /// </summary>
        public static void DrawInfo(int x, int y, Graphics g)
        {
            g.FillEllipse(Brushes.Orange, x - 10, y - 10, 20, 20);
            g.DrawString("i", font, Brushes.White, x - 4, y - 8);
        }
    }
}
