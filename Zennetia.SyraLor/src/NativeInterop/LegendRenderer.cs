/*
 * Builds a legend bitmap for an external layer from two resources, found by substituting png and
 * json into the legend-data address. Render loads the PNG only to compare its pixel width with the
 * number of palette entries read from the JSON. That comparison decides whether every entry is
 * kept or an evenly spaced subset of at most 15. BuildLegend then draws a swatch column with
 * labels beside it and, when a description exists, a rotated title along the left edge, using the
 * size and swatch position from CalculateLayout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Nii.JSON;

namespace NativeInterop
{
    internal class LegendRenderer
    {
        private readonly string legendDataUrl;
        private readonly string description;

        public LegendRenderer(ExternalLayer layer) : this(layer.Description, layer.LegendDataUrl)
        {
        }

        internal LegendRenderer(string description, string legendDataUrl)
        {
            this.description = description;
            this.legendDataUrl = legendDataUrl;
        }

        private class LegendEntry
        {
            public Color Color;
            public string Label;
        }

        private enum LayoutKind
        {
            Stacked,
            Columns
        }

        private const string ExtensionPlaceholder = "{Extension}";
        private const string PngExtension = "png";
        private const string JsonExtension = "json";
        private const int SwatchSize = 16;
        private const int BorderWidth = 1;
        /// <summary>
        /// This is the minimum length in pixels of the box the rotated title may wrap within, while
        /// MaxTitleHeight caps its thickness across the legend.
        /// </summary>
        private const int MinTitleLength = 250;
        private const int MaxTitleHeight = 60;
        private static readonly Font LabelFont = new Font("Open Sans", 10f, GraphicsUnit.Pixel);
        private static readonly Font TitleFont = new Font("Open Sans", 12f, FontStyle.Bold, GraphicsUnit.Pixel);
        private static readonly StringFormat TitleFormat = new StringFormat { Trimming = StringTrimming.Word, Alignment = StringAlignment.Center };

        public Image Render()
        {
            using (Bitmap legendImage = LoadLegendImage())
            {
                List<LegendEntry> entries = LoadEntries();
                LayoutKind layout = DetermineLayout(legendImage, entries);
                List<LegendEntry> selected = SelectEntries(entries, layout);
                return BuildLegend(selected);
            }
        }

        private Image BuildLegend(List<LegendEntry> entries)
        {
            SolidBrush textBrush = new SolidBrush(Color.Black);
            using (Bitmap swatches = DrawSwatches(entries))
            {
                // Padding is half a swatch width, 8 pixels with 16-pixel swatches; CalculateLayout
                // derives the same value, so the two must stay in step.
                int padding = swatches.Width/2;
                Point swatchOrigin;
                SizeF titleSize;
                Size size = CalculateLayout(entries, swatches, out swatchOrigin, out titleSize);
                var legend = new Bitmap(size.Width, size.Height);
                using (Graphics graphics = Graphics.FromImage(legend))
                {
                    // Clearing to black and then filling white inset by one pixel leaves a
                    // one-pixel black frame, matching the 1 added on each side in CalculateLayout.
                    graphics.Clear(Color.Black);
                    graphics.FillRectangle(Brushes.White, 1, 1, size.Width - 2, size.Height - 2);
                    graphics.DrawImageUnscaled(swatches, swatchOrigin.X, swatchOrigin.Y);
                    graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    int labelX = swatchOrigin.X + swatches.Width + padding;
                    for (int index = 0; index < entries.Count; index++)
                    {
                        int labelY = index*SwatchSize + swatchOrigin.Y;
                        graphics.DrawString(entries[index].Label,
                            LabelFont, textBrush, labelX, labelY);
                    }
                    if (!string.IsNullOrEmpty(description))
                    {
                        // Moving the origin to the bottom-left and rotating by -90 makes text run
                        // upward. In this frame x runs up the height, so (size.Height -
                        // titleSize.Width)/2 centres the title and y = 1 + padding sets it inside
                        // the left border.
                        graphics.TranslateTransform(0, size.Height);
                        graphics.RotateTransform(-90);
                        graphics.DrawString(description, TitleFont, textBrush,
                            new RectangleF((size.Height - titleSize.Width)/2, 1 + padding,
                                titleSize.Width, titleSize.Height), TitleFormat);
                    }
                }
                return legend;
            }
        }

        private Size CalculateLayout(List<LegendEntry> entries, Image swatches, out Point swatchOrigin,
            out SizeF titleSize)
        {
            int padding = swatches.Width/2;
            using (Graphics graphics = Graphics.FromImage(swatches))
            {
                int labelWidth = MeasureWidestLabel(entries, graphics);
                // For example, 16-pixel swatches and a 60-pixel widest label give 1+8+16+8+60+8+1
                // = 102 pixels of width.
                int width = 1 + padding + swatches.Width + padding + labelWidth + padding + 1;
                int height = 1 + padding*2 + 1;
                if (string.IsNullOrEmpty(description))
                {
                    height += swatches.Height;
                    swatchOrigin = new Point(1 + padding, 1 + padding);
                    titleSize = SizeF.Empty;
                }
                else
                {
                    graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    // The title is measured in its rotated frame, in a box at least 250 long and
                    // 60 thick, so measured.Width becomes vertical extent and measured.Height
                    // horizontal extent.
                    SizeF measured = graphics.MeasureString(description, TitleFont,
                        new SizeF(Math.Max(MinTitleLength, swatches.Height), MaxTitleHeight),
                        TitleFormat);
                    height += (int) Math.Max(swatches.Height, measured.Width);
                    width += (int) measured.Height + padding;
                    // Swatches sit to the right of the title strip and are centred vertically; a
                    // height of 268 with an 80-pixel column puts them at y = 94.
                    swatchOrigin = new Point(1 + padding + (int)measured.Height + padding, (height - swatches.Height)/2);
                    titleSize = measured;
                }
                return new Size(width, height);
            }
        }

        private int MeasureWidestLabel(List<LegendEntry> entries, Graphics graphics)
        {
            int widest = int.MinValue;
            foreach (LegendEntry entry in entries)
            {
                float width = graphics.MeasureString(entry.Label,
                    LabelFont).Width;
                if (width > widest)
                {
                    widest = (int) width;
                }
            }
            return widest;
        }

        private Bitmap DrawSwatches(List<LegendEntry> entries)
        {
            // Each entry gets one 16-pixel square stacked downward, so five entries give a 16 by
            // 80 bitmap.
            var swatches = new Bitmap(SwatchSize, entries.Count*SwatchSize);
            using (Graphics graphics = Graphics.FromImage(swatches))
            {
                for (int index = 0; index < entries.Count; index++)
                {
                    var brush = new SolidBrush(entries[index].Color);
                    graphics.FillRectangle(brush, 0, index*SwatchSize, SwatchSize, SwatchSize);
                }
            }
            return swatches;
        }

        private List<LegendEntry> SelectEntries(List<LegendEntry> entries, LayoutKind layout)
        {
            if (layout == LayoutKind.Stacked)
            {
                return entries;
            }
            // For example, 45 entries give ratio 3, step 3 and start (45-42)/2 = 1, picking
            // indices 1, 4, …, 43. With 29 entries, floor gives 1, but 2*14 = 28 < 29, so step
            // becomes 2 and indices 0 to 28 are taken.
            double ratio = entries.Count/(double) 15;
            int step = Math.Max(1, (int) Math.Floor(ratio));
            if (Math.Ceiling(ratio)*14 < entries.Count)
            {
                step = (int) Math.Ceiling(ratio);
            }
            // Start centres the sampled span. With 14 or fewer entries it is 0 and the step is 1,
            // so all entries are returned.
            int start = Math.Max(0, (entries.Count - 14*step)/2);
            var selected = new List<LegendEntry>();
            for (int index = 0; index < 15 && start + index*step < entries.Count; index++)
            {
                selected.Add(entries[start + index*step]);
            }
            return selected;
        }

        private List<LegendEntry> LoadEntries()
        {
            string url = legendDataUrl.Replace(ExtensionPlaceholder, JsonExtension);
            using (Stream stream = StatusCodeClassifier.OpenStream(url))
            using (var reader = new StreamReader(stream))
            {
                var root = new JSONObject(reader.ReadToEnd());
                // Only the first palette's entries are read; a "value" that is not a string
                // becomes a null label.
                JsonArray paletteEntries = (JsonArray) ((root["palettes"] as JsonArray)[0] as JSONObject)["entries"];
                var entries = new List<LegendEntry>();
                foreach (object item in paletteEntries.Values)
                {
                    var entry = item as JSONObject;
                    Color color = ParseColor(entry["color"] as string);
                    entries.Add(new LegendEntry { Color = color, Label = entry["value"] as string });
                }
                // Reversing puts the last JSON entry in the top row of the legend.
                entries.Reverse();
                return entries;
            }
        }

        private Bitmap LoadLegendImage()
        {
            string url = legendDataUrl.Replace(ExtensionPlaceholder, PngExtension);
            using (Stream stream = StatusCodeClassifier.OpenStream(url))
            {
                var image = Image.FromStream(stream);
                return new Bitmap(image);
            }
        }

        private Color ParseColor(string html)
        {
            // FromHtml reads eight hex digits as alpha, red, green, blue. The reordering restores
            // the channels when the string is written red, green, blue, alpha.
            Color parsed = ColorTranslator.FromHtml(html);
            return Color.FromArgb(parsed.B, parsed.A, parsed.R, parsed.G);
        }

        private LayoutKind DetermineLayout(Image legendImage, List<LegendEntry> entries)
        {
            // A PNG exactly one pixel wide per entry selects the sampled Columns layout; any other
            // width keeps every entry stacked.
            if (legendImage.Width != entries.Count)
            {
                return LayoutKind.Stacked;
            }
            return LayoutKind.Columns;
        }
    }
}
