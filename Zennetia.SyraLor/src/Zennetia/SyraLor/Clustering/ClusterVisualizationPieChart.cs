/*
 * Turns a cluster into a self-describing image id string and renders that id back into a bitmap
 * pie chart. GetImageId asks the supplied delegate for a chart, then writes the cluster count,
 * centre-of-gravity offset, rectangle size and each ring's radius and slices into a
 * colon-separated id. GetImage parses that id with ExtractChart and does not use the delegate
 * again. Rings are drawn by DrawPieRing, and the count is drawn by DrawOutlinedText.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using NativeInterop;
using Zennetia.SyraLor.Clustering;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Clustering
{
    public class ClusterVisualizationPieChart : ClusterVisualization
    {
        /// <summary>
        /// Called with the cluster summary and count; its rings and slices become part of the image
        /// id.
        /// </summary>
        private readonly PieChartDelegate _processSummary;
        /// <summary>
        /// Setting this to null suppresses the count label on multi-item clusters.
        /// </summary>
        public Font Font = new Font("Arial", 16f, FontStyle.Bold);

        public ClusterVisualizationPieChart(PieChartDelegate processSummary)
        {
            _processSummary = processSummary;
        }

        /// <summary>
        /// Example: count 5, offset (10,12), size 40x40 and one ring of radius 18 with red×3 and
        /// blue×2 gives "5:10:12:40:40:18;FFFF0000;3;FF0000FF;2".
        /// </summary>
        public override string GetImageId(Cluster cluster)
        {
            var pieChart = _processSummary(cluster.Summary, cluster.Count);
            SyraLorLicense.RequireClustering();

            var imageId = new StringBuilder();
            imageId.AppendFormat(
            "{0}:{1}:{2}:{3}:{4}",
            cluster.Count, cluster.CenterOfGravityOffset.X, cluster.CenterOfGravityOffset.Y,
            cluster.Rectangle.Width, cluster.Rectangle.Height);

            foreach (var ring in pieChart.Rings)
            {
                imageId.AppendFormat(":{0}", ring.Radius);
                // Slices use ';' inside a ring, so the ':' split in ExtractChart keeps each ring
                // with its slices in one part.
                ring.Slices.ForEach(slice => imageId.AppendFormat(";{0};{1}", slice.SectionColor.ToArgb().ToString("X8"), slice.Count));
            }

            return imageId.ToString();
        }

        public override Image GetImage(string imageId)
        {
            SyraLorLicense.RequireClustering();
            var chart = ExtractChart(imageId);
            var rings = chart.Rings;
            // Sorting largest radius first means smaller rings are painted over larger ones and
            // stay visible.
            rings.Sort(delegate(PieRing ringA, PieRing ringB) { return ringB.Radius - ringA.Radius; });
            var image = new Bitmap(chart.Size.Width, chart.Size.Height);
            using (var imageGraphics = Graphics.FromImage(image))
            {
                // A single-item cluster shows only the feature image, shifted so its anchor point
                // lands on the chart origin.
                if (chart.Count == 1)
                {
                    if (FeatureImage != null)
                    {
                        imageGraphics.DrawImage(FeatureImage, chart.Origin.X - FeatureImageAnchor.X, chart.Origin.Y - FeatureImageAnchor.Y);
                    }
                }
                else
                {
                    imageGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    using (var bgBrush = new SolidBrush(Color.FromArgb(25, 0, 0, 0)))
                    {
                        imageGraphics.FillRectangle(bgBrush, 0, 0, chart.Size.Width, chart.Size.Height);
                    }

                    using (var rectPen = new Pen(Color.FromArgb(100, 0, 0, 0), 1))
                    {
                        // Width and height are reduced by one because DrawRectangle's outline
                        // reaches one pixel past the given size.
                        imageGraphics.DrawRectangle(rectPen, 0, 0, chart.Size.Width - 1, chart.Size.Height - 1);
                    }

                    foreach (var ring in rings) DrawPieRing(ring, imageGraphics, chart.Origin);

                    if (Font != null) DrawOutlinedText(chart.Count.ToString(), Font, chart.Origin, imageGraphics);
                }
            }

            return image;
        }

        /// <summary>
        /// The first five fields are count, origin X/Y and size; every later field is a ring
        /// "radius;color;count;…".
        /// </summary>
        private PieChart ExtractChart(string imageId)
        {
            var parts = imageId.Split(':');
            var index = 0;
            var chart = new PieChart(int.Parse(parts[index++]));
            chart.Origin = new System.Drawing.Point(int.Parse(parts[index++]), int.Parse(parts[index++]));
            chart.Size = new System.Drawing.Size(int.Parse(parts[index++]), int.Parse(parts[index++]));

            for (; index < parts.Length; index++)
            {
                var ringParts = parts[index].Split(';');
                var ringIndex = 0;
                var ring = new PieRing(int.Parse(ringParts[ringIndex++]));

                while (ringIndex < ringParts.Length)
                {
                    // Eight hex digits such as FFFF0000 parse back into the same signed ARGB value
                    // that ToArgb produced.
                    var color = Color.FromArgb(int.Parse(ringParts[ringIndex++], NumberStyles.HexNumber));
                    var slice = new PieSlice(color, int.Parse(ringParts[ringIndex++]));
                    // Proportion is relative to the whole cluster count, for example 3 of 5 gives
                    // 0.6, or 216 degrees.
                    slice.Proportion = slice.Count * 1d / chart.Count;
                    ring.Slices.Add(slice);
                }

                chart.AddRing(ring);
            }

            return chart;
        }

        /// <summary>
        /// Slices start at -90 degrees (top) and run clockwise up to 270, one full turn. For
        /// proportions 0.6 and 0.4 the angles go -90→126→270. The tolerance absorbs float rounding.
        /// </summary>
        private void DrawPieRing(PieRing ring, Graphics imageGraphics, System.Drawing.Point center)
        {
            var tolerance = 0.001f;
            var size = new System.Drawing.Size(ring.Radius * 2, ring.Radius * 2);
            var bounds = new System.Drawing.Rectangle(new System.Drawing.Point(center.X - ring.Radius, center.Y - ring.Radius), size);

            using (var outlinePen = new Pen(Color.Black, 2))
            {
                imageGraphics.DrawEllipse(outlinePen, bounds);
            }

            var startAngle = -90f;

            foreach (var slice in ring.Slices)
            {
                using (var sliceBrush = new SolidBrush(slice.SectionColor))
                {
                    var sweepAngle = (float)(slice.Proportion * 360);
                    if (startAngle + sweepAngle <= 270f + tolerance)
                    {
                        imageGraphics.FillPie(sliceBrush, bounds, startAngle, sweepAngle);
                        startAngle += sweepAngle;
                        continue;
                    }

                    // A slice that would overrun the full circle is clipped at 270, and any
                    // remaining slices are skipped.
                    imageGraphics.FillPie(sliceBrush, bounds, startAngle, 270f - startAngle);
                    startAngle = 270f;
                    break;
                }
            }
            // If slice counts add up to less than the cluster count, the uncovered arc is filled
            // black.
            if (startAngle < 270f - tolerance)
            {
                imageGraphics.FillPie(Brushes.Black, bounds,
                                      startAngle, 270f - startAngle);
            }
        }

        internal static void DrawOutlinedText(string text, Font font, System.Drawing.Point place, Graphics imageGraphics)
        {
            using (var sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                using (var path = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    path.AddString(text, font.FontFamily, (int)font.Style, font.Size, place, sf);
                    // Pens of width 1 to 5 in translucent white are stacked to build a soft halo
                    // before the black fill.
                    for (var i = 1; i < 6; i++)
                    {
                        using (Pen outlinePen = new Pen(Color.FromArgb(80, 255, 255, 255), i))
                        {
                            outlinePen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                            imageGraphics.DrawPath(outlinePen, path);
                        }
                    }
                    imageGraphics.FillPath(Brushes.Black, path);
                }
            }
        }
    }
}
