/*
 * Draws a map scale bar image with an imperial ruler above a horizontal baseline and a metric
 * ruler below it. GetImage takes a size in miles per pixel and picks yards and metres for short
 * bars, otherwise miles and kilometres. It converts that size into each unit and calls DrawBars
 * once per unit to place ticks and labels. The brush and the chosen units are stored in fields, so
 * each call depends on state left by the previous one, and one instance should not draw
 * concurrently.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using Zennetia.SyraLor.ImageUtils;
using NativeInterop;

#endregion

namespace Zennetia.SyraLor.ImageUtils
{
    public class ScaleBar
    {
        private Brush p_Brush;
        private Font p_Font = new Font("Arial", 7, FontStyle.Regular);
        /// <summary>
        /// Every DistanceUnit that GetImage can select must have an entry, or the lookup throws.
        /// SetUp fills all eight, and SetUnitAbbreviation only overwrites entries.
        /// </summary>
        private Dictionary<DistanceUnit, string> unitAbbreviations = new Dictionary<DistanceUnit, string>();

        private DistanceUnit imperialUnit = DistanceUnit.MILES;
        private DistanceUnit metricUnit = DistanceUnit.KILOMETERS;

        public ScaleBar(Font font)
        {
            p_Font = font;
            SetUp();
        }

        public ScaleBar()
        {
            p_Font = new Font("Arial", 7, FontStyle.Regular);
            SetUp();
        }

        private void SetUp()
        {
            unitAbbreviations[DistanceUnit.DEGREES] = "deg";
            unitAbbreviations[DistanceUnit.FEET] = "ft";
            unitAbbreviations[DistanceUnit.KILOMETERS] = "km";
            unitAbbreviations[DistanceUnit.METERS] = "m";
            unitAbbreviations[DistanceUnit.MILES] = "mi";
            unitAbbreviations[DistanceUnit.NAUTICAL_MILES] = "nm";
            unitAbbreviations[DistanceUnit.RADIANS] = "rad";
            unitAbbreviations[DistanceUnit.YARDS] = "yrd";
        }

        public void SetUnitAbbreviation(DistanceUnit unit, string abbreviation)
        {
            unitAbbreviations[unit] = abbreviation;
        }

        /// <summary>
        /// width arrives as units per pixel and becomes the total distance spanned by the bar.
        /// inverted draws the ticks below the line with labels beneath them.
        /// </summary>
        void DrawBars(double width, Graphics g, int x, int y, int barWidth, int barHeight, bool inverted)
        {
            width *= barWidth;
            
            // These are (threshold, interval) pairs: the interval of the first pair whose
            // threshold exceeds the bar distance is used. Each interval is smaller than its own
            // threshold, so comparing odd positions never stops the loop early.
            double[] ticks = new double[]
                {
                    .3, .1,
                    .5, .2,
                    .51, .5,
                    .7, .2,
                    .9, .4,
                    2, .5,
                    5, 1,
                    8, 2,
                    15, 4,
                    20, 5, 
                    50, 10,
                    80, 20,
                    100, 25, 
                    200, 50, 
                    500, 100, 
                    1000, 200, 
                    1500, 500, 
                    3000, 1000, 
                    5000, 2000,
                    20000, 4000
                };

            double interval = ticks[1];
            for(int i = 0; i < ticks.Length -1; i++)
            {
                interval = ticks[i + 1];
                // Example: a distance of 3 passes every threshold up to 5, giving interval 1. A
                // distance of 20000 or more ends the loop with 4000.
                if(width < ticks[i])
                {
                    break;
                }
            }

            // Example: a distance of 3 and a barWidth of 150 give 3 ticks 50 px apart, labelled 1,
            // 2 and 3. A fractional count is truncated by the loop bound.
            double nbrTicks = width / interval;
            double tickInterval = barWidth / nbrTicks;

            double tickVal = interval;
            double tickLeft = x + tickInterval;

            NumberFormatInfo fi = new NumberFormatInfo();
            if(interval < 1.0)
            {
                fi.NumberDecimalDigits = 1;
            }
            else
            {
                fi.NumberDecimalDigits = 0;
            }

            // Non-inverted ticks rise from y - barHeight up to the baseline, while inverted ticks
            // start one pixel below it.
            int lineTop = y + 1;
            if(!inverted)
            {
                lineTop = y - barHeight;
            }

            for(int i = 0; i < (int)nbrTicks; i++)
            {
                string label = tickVal.ToString(fi);
                SizeF sz = g.MeasureString(label, p_Font);
                int toOffset = (int)sz.Height + 1;
                if(inverted)
                {
                    toOffset = -1;
                }

                // The label's right edge is aligned to the tick. It sits one text height above the
                // line, or just below it when inverted.
                g.DrawString(label, p_Font, p_Brush, (float)tickLeft - (sz.Width - 1), y - (float)toOffset);
                g.FillRectangle(p_Brush, (int)tickLeft, lineTop, 1, barHeight);

                tickLeft += tickInterval;
                tickVal += interval;
            }
        }

        public Image GetImage(double pixelsize, int width, int height, Color bground, Color text)
        {
            // The previous call's brush is disposed here because DrawBars reads p_Brush rather
            // than taking a parameter.
            if(p_Brush != null)
            {
                p_Brush.Dispose();
            }
            p_Brush = new SolidBrush(text);
            Brush textBrush = p_Brush;


            Bitmap img = ImageFactory.CreateTransparentBitmap(width, height);

            using(Graphics g = Graphics.FromImage(img))
            {
                g.FillRectangle(new SolidBrush(bground), 0, 0, width, height);

                int halfHeight = height / 2;
                // The labels are measured with the units left by the previous call, which are
                // miles and kilometres on the first call, before this call picks its own units.
                int maxUnitWidth = Math.Max((int)g.MeasureString(unitAbbreviations[imperialUnit], p_Font).Width, (int)g.MeasureString(unitAbbreviations[metricUnit], p_Font).Width);

                // This leaves room for the label column, a 6 px left gap and a 3 px right margin.
                int barWidth = (width - (maxUnitWidth + 9));

                double barLength = pixelsize * barWidth;
                // pixelsize is in miles, so this compares the bar length in miles. For example,
                // 0.001 mi/px across 100 px gives 0.1, which selects yards and metres.
                if(barLength < 0.12)
                {
                    // yards & meters
                    imperialUnit = DistanceUnit.YARDS;
                    metricUnit = DistanceUnit.METERS;
                }
                else
                {
                    // miles & kilometers (default)
                    imperialUnit = DistanceUnit.MILES;
                    metricUnit = DistanceUnit.KILOMETERS;
                }
                
                // Labels
                string imperialLabel = unitAbbreviations[imperialUnit];
                string metricLabel = unitAbbreviations[metricUnit];

                // The imperial label sits above the baseline row and the metric label below it,
                // matching the two rulers.
                g.DrawString(imperialLabel, p_Font, textBrush, 3, halfHeight - p_Font.Height);
                g.DrawString(metricLabel, p_Font, textBrush, 3, halfHeight);

                // Base line
                g.FillRectangle(textBrush, maxUnitWidth + (6), halfHeight, width - (maxUnitWidth + 9), 1);

                // Edge left
                g.FillRectangle(textBrush, maxUnitWidth + (6), halfHeight - 6, 1, 12);


                // The imperial ruler is drawn above the line, and the metric ruler below it with
                // inverted set to true.
                this.DrawBars
                    (MathUtil.ConvertUnits(pixelsize, DistanceUnit.MILES, imperialUnit), 
                    g, maxUnitWidth + (6), halfHeight, barWidth, 5, false);
                
                this.DrawBars
                    (MathUtil.ConvertUnits(pixelsize, DistanceUnit.MILES, metricUnit), 
                    g, maxUnitWidth + (6), halfHeight, barWidth, 5, true);
            }
            return img;
        }


    }
}
