/*
 * Captures a WinForms control into a bitmap, stamps it with a date, and either saves it as PNG or
 * prints it, optionally with an info box in the bottom-right corner. The save and print paths both
 * call GetSnapshot and then DrawTimestamp, and only after the user confirms the dialog do they
 * draw the box with DrawHeader followed by FillHeader. DrawHeader and FillHeader share the layout
 * constants, so the text lands inside the grid lines. Route screenshots instead write a title and
 * a START marker onto a bitmap the caller already has.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using zalnetec.awm.Geographic.Addresses;
using Zalnetec.Library.Data;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.PointRoutes;
using Zennetia.SyraLor;
using Rectangle = System.Drawing.Rectangle;

namespace zalnetec.awm.Maps
{
    public class ScreenshotFactory
    {
        private static readonly int BOX_WIDTH = 330;
        private static readonly int ROW_HEIGHT = 22;
        /// <summary>
        /// Seven rows of 22 px give a 154 px box. Rows 0 to 4 carry timestamp, user, position and
        /// the two address lines, and row 6 carries the footer text.
        /// </summary>
        private static readonly int BOX_HEIGHT = ROW_HEIGHT * 7;
        private static readonly int MARGIN = 6;
        private static readonly int DOUBLE_MARGIN = 2 * MARGIN;
        private static readonly int FIRST_COLUMN_WIDTH = 100;
        /// <summary>
        /// Half the margin, 3 px: FillHeader uses it to inset text from the box corner that
        /// DrawHeader draws 6 px from the edges.
        /// </summary>
        private static readonly float TEXT_PADDING = MARGIN / 2f;

        /// <summary>
        /// Returns a new bitmap the size of the control, with the control drawn at the origin; the
        /// caller owns the bitmap.
        /// </summary>
        public Bitmap GetSnapshot(Control control)
        {
            Rectangle rect = control.Bounds;
            var bitmap = new Bitmap(rect.Width, rect.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, rect.Width, rect.Height));
            return bitmap;
        }

        /// <summary>
        /// Writes today's date in dd.MM.yyyy form, independent of the UI culture, in the
        /// bottom-left corner. The translucent grey band behind it is 20 px wider and 10 px taller
        /// than the measured text.
        /// </summary>
        public void DrawTimestamp(Bitmap bitmap)
        {
            Graphics gr = Graphics.FromImage(bitmap);
            string timestamp = DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            Font stampfont = new Font("Arial", 16, FontStyle.Bold);
            SizeF size = gr.MeasureString(timestamp, stampfont);
            gr.FillRectangle(new SolidBrush(Color.FromArgb(150, 221, 221, 221)), 0, bitmap.Height - size.Height - 10, size.Width + 20, size.Height + 10);
            gr.DrawString(timestamp, stampfont, Brushes.Black, 10, bitmap.Height - size.Height - 5);
        }

        public void SnapshotAndSave(UserControl control, AddressInformation address, LatLon positon, string userInformation, string assemblyInformation, bool addInfoBox)
        {
            //Calculate the Bitmap of the desired size
            Bitmap bitmap = GetSnapshot(control);
            // Only the size matters here: DrawHeader and FillHeader anchor the box to the
            // bottom-right of this rectangle.
            Rectangle bounds = new Rectangle(0, 0, control.Size.Width, control.Size.Height);

            DrawTimestamp(bitmap);

            // ask user where to save screenshot
            SaveFileDialog dialog = new SaveFileDialog { Filter = "PNG-Datei(*.png)|*.png", FileName = "PrisatraScreenshot", Title = "Kartenausschnitt als Bild speichern" };

            // The timestamp is already on the bitmap at this point, but the info box is only added
            // once a file name has been chosen.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Add a info box to the screenshot
                if (addInfoBox)
                {
                    using (var gr = Graphics.FromImage(bitmap))
                    {
                        DrawHeader(gr, bounds);
                        FillHeader(gr, bounds, address, positon, userInformation, assemblyInformation);
                    }
                }

                //Save the screenshot to a file (the user will be asked for the file location)
                bitmap.Save(dialog.FileName, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Same flow as SnapshotAndSave, but the image is sent to a printer chosen in a dialog,
        /// scaled down when it exceeds the page limits.
        /// </summary>
        public void SnapshotAndPrint(UserControl control, AddressInformation address, LatLon positon, string userInformation, string assemblyInformation, bool addInfoBox)
        {
            //Calculate the Bitmap of the desired size
            Bitmap bitmap = GetSnapshot(control);
            DrawTimestamp(bitmap);
            Rectangle bounds = new Rectangle(0, 0, control.Size.Width, control.Size.Height);

            var p = new PrintDialog();
            var pd = new PrintDocument();
            pd.DefaultPageSettings.Landscape = true;

            if (p.ShowDialog() == DialogResult.OK)
            {
                // Assigning the chosen printer settings here is why landscape is set again on them
                // in the next lines.
                pd.PrinterSettings = p.PrinterSettings;

                // print settings
                pd.PrinterSettings.DefaultPageSettings.Landscape = true;
                // Margins are set to the printer's hard margins, so MarginBounds in the page
                // handler spans about the whole printable area.
                pd.PrinterSettings.DefaultPageSettings.Margins.Bottom = (int)pd.PrinterSettings.DefaultPageSettings.HardMarginY;
                pd.PrinterSettings.DefaultPageSettings.Margins.Top = (int)pd.PrinterSettings.DefaultPageSettings.HardMarginY;
                pd.PrinterSettings.DefaultPageSettings.Margins.Right = (int)pd.PrinterSettings.DefaultPageSettings.HardMarginX;
                pd.PrinterSettings.DefaultPageSettings.Margins.Left = (int)pd.PrinterSettings.DefaultPageSettings.HardMarginX;

                pd.PrintPage += (sender, args) =>
                {
                    // These limits are the margin rectangle's size less its offset. For example,
                    // with MarginBounds at X=50, Width=1050 the horizontal limit is 1000.
                    int leftMargin = args.MarginBounds.Width - args.MarginBounds.X;
                    int topMargin = args.MarginBounds.Height - args.MarginBounds.Y;

                    Rectangle r = new Rectangle
                    {
                        X = args.MarginBounds.X,
                        Y = args.MarginBounds.Y
                    };

                    // An image that fits is printed at its own size; it is never scaled up.
                    if (bitmap.Height <= topMargin && bitmap.Width <= leftMargin)
                    {
                        r.Width = bitmap.Width;
                        r.Height = bitmap.Height;
                    }
                    else
                    {
                        var wRatio = (double)leftMargin / bitmap.Width;
                        var hRatio = (double)topMargin / bitmap.Height;

                        // The smaller ratio keeps the aspect ratio and fits both limits. For
                        // example, with limits 1000x700 and a 1600x900 image, wRatio=0.625 and
                        // hRatio≈0.778, so the image prints at 1000x562.
                        var ratio = Math.Min(wRatio, hRatio);

                        r.Width = (int)(bitmap.Width * ratio);
                        r.Height = (int)(bitmap.Height * ratio);
                    }

                    // Add a info box to the screenshot
                    if (addInfoBox)
                    {
                        // The box is drawn into the shared bitmap inside the page handler, so it
                        // runs each time a page is rendered.
                        using (var gr = Graphics.FromImage(bitmap))
                        {
                            DrawHeader(gr, bounds);
                            FillHeader(gr, bounds, address, positon, userInformation, assemblyInformation);
                        }
                    }

                    // use the bitmap to print the image on the page
                    args.Graphics.DrawImage(bitmap, r);
                };

                // start printing
                pd.Print();
            }
        }

        /// <summary>
        /// Draws the box outline and grid. On an 800x600 image the box starts at (464,440) and ends
        /// at (794,594), 6 px from the right and bottom edges.
        /// </summary>
        private static void DrawHeader(Graphics gr, Rectangle bounds)
        {
            Pen boxPen = new Pen(new SolidBrush(Color.FromArgb(40, 40, 40)), 2);
            int headerX = bounds.Width - BOX_WIDTH - MARGIN;
            int headerY = bounds.Height - BOX_HEIGHT - MARGIN;

            // normalize the blending circle
            var normalizeRectangle = new Rectangle(new Point(bounds.Width - BOX_WIDTH - DOUBLE_MARGIN, bounds.Height - BOX_HEIGHT - DOUBLE_MARGIN), new Size(BOX_WIDTH + DOUBLE_MARGIN, BOX_HEIGHT + DOUBLE_MARGIN));
            gr.FillRectangle(Brushes.White, normalizeRectangle);

            // paint the rect and the header
            Rectangle rect = new Rectangle(new Point(headerX, headerY), new Size(BOX_WIDTH, BOX_HEIGHT));
            gr.DrawRectangle(boxPen, rect);
            // The outer frame is 2 px thick; the inner row lines drawn next are 1 px.
            boxPen.Width = 1;

            // Outlining rows 1 and 2 produces separators under the timestamp and position rows.
            // Row 6 is outlined to frame the footer line.
            Rectangle row = new Rectangle(new Point(headerX, headerY + ROW_HEIGHT), new Size(BOX_WIDTH, ROW_HEIGHT));
            gr.DrawRectangle(boxPen, row);
            row = new Rectangle(new Point(headerX, headerY + ROW_HEIGHT * 2), new Size(BOX_WIDTH, ROW_HEIGHT));
            gr.DrawRectangle(boxPen, row);
            row = new Rectangle(new Point(headerX, headerY + ROW_HEIGHT * 6), new Size(BOX_WIDTH, ROW_HEIGHT));
            gr.DrawRectangle(boxPen, row);
            // The column divider runs from the box top down to the top of the footer row (y =
            // height - 6 - 22), so the footer text spans the full width.
            gr.DrawLine(boxPen, headerX + FIRST_COLUMN_WIDTH, headerY, headerX + FIRST_COLUMN_WIDTH, bounds.Height - MARGIN - ROW_HEIGHT);
            gr.Flush();
        }

        private static void FillHeader(Graphics gr, Rectangle bounds, AddressInformation address, LatLon mapCenter, string userInformation, string assemblyInformation)
        {
            var brush = new SolidBrush(Color.FromArgb(40, 40, 40));
            var boldFont = new Font("Thaoma", 10, FontStyle.Bold);
            var regularFont = new Font("Thaoma", 10);

            // The text origin is inset by TEXT_PADDING rather than MARGIN. On 800x600 this puts
            // the labels at (467,443), 3 px inside the frame corner.
            var headerX = bounds.Width - BOX_WIDTH - TEXT_PADDING;
            var headerY = bounds.Height - BOX_HEIGHT - TEXT_PADDING;

            gr.DrawString("Zeitstempel:", boldFont, brush, new PointF(headerX, headerY));
            gr.DrawString("Benutzer:", boldFont, brush, new PointF(headerX, headerY + ROW_HEIGHT));
            gr.DrawString("Position:", boldFont, brush, new PointF(headerX, headerY + ROW_HEIGHT * 2));
            gr.DrawString("Adresse:", boldFont, brush, new PointF(headerX, headerY + ROW_HEIGHT * 3));

            // Width left for the value column: 330 - 12 - 100 - 6 = 212 px. Only the user text is
            // shortened to fit it.
            var maxWidth = BOX_WIDTH - DOUBLE_MARGIN - FIRST_COLUMN_WIDTH - 2 * TEXT_PADDING;
            // Values start FIRST_COLUMN_WIDTH to the right of the labels, at x=567 on an 800-wide
            // image, just past the divider.
            headerX = bounds.Width - BOX_WIDTH - TEXT_PADDING + FIRST_COLUMN_WIDTH;
            // The timestamp uses the current culture's short date and time, unlike the fixed
            // format of DrawTimestamp.
            gr.DrawString(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString(), regularFont, brush, new PointF(headerX, headerY));
            gr.DrawString(GetNotTooLongString(userInformation, gr, regularFont, maxWidth), regularFont, brush, new PointF(headerX, headerY + ROW_HEIGHT));
            gr.DrawString(mapCenter.ToString(), regularFont, brush, new PointF(headerX, headerY + ROW_HEIGHT * 2));

            // The address takes two rows: street and house number on row 3, zip code and city on
            // row 4, under one label.
            gr.DrawString(address.Street + " " + address.Housenumber, regularFont, brush, new PointF(headerX, headerY + ROW_HEIGHT * 3));
            gr.DrawString(address.Zipcode + " " + address.City, regularFont, brush, new PointF(headerX, headerY + ROW_HEIGHT * 4));

            // The footer sits in the last row, 22 px plus padding above the bottom edge, in a
            // smaller 8 pt font.
            gr.DrawString("Screenshot erzeugt mit " + assemblyInformation, new Font("Thaoma", 8), brush, new PointF(bounds.Width - BOX_WIDTH - TEXT_PADDING, bounds.Height - ROW_HEIGHT - TEXT_PADDING));
            gr.Flush();
        }

        /// <summary>
        /// Public entry point for adding the info box to an already captured bitmap; the caller
        /// supplies the bounds to anchor it to.
        /// </summary>
        public void DrawInfoBox(Bitmap bitmap, Rectangle bounds, AddressInformation address, LatLon position, string userInformation, string assemblyInformation)
        {
            using (var gr = Graphics.FromImage(bitmap))
            {
                DrawHeader(gr, bounds);
                FillHeader(gr, bounds, address, position, userInformation, assemblyInformation);
            }
        }

        /// <summary>
        /// Shortens the text until it measures no wider than maxWidth. The first pass drops four
        /// characters and appends "...". Every later pass drops those three dots plus one more
        /// character, so each loop trims one real character. Example: "abcdefgh" becomes "abcd..."
        /// then "abc...".
        /// </summary>
        private static string GetNotTooLongString(string input, Graphics gr, Font font, float maxWidth)
        {
            while (gr.MeasureString(input, font).Width > maxWidth)
            {
                // cut off the existing string and append '...'
                input = input.Substring(0, input.Length - 4); // -4, because the length is bigger, than the displayed widt, because where is '..' 
                input += "...";
            }

            return input;
        }

        /// <summary>
        /// Prints any image using the same landscape setup, hard margins and fit-to-page scaling as
        /// SnapshotAndPrint, without adding a timestamp or info box.
        /// </summary>
        public void Print(System.Drawing.Image image)
        {
            var p = new PrintDialog();
            var pd = new PrintDocument();
            pd.DefaultPageSettings.Landscape = true;

            if (p.ShowDialog() == DialogResult.OK)
            {
                pd.PrinterSettings = p.PrinterSettings;

                // print settings
                pd.PrinterSettings.DefaultPageSettings.Landscape = true;
                pd.PrinterSettings.DefaultPageSettings.Margins.Bottom = (int)pd.PrinterSettings.DefaultPageSettings.HardMarginY;
                pd.PrinterSettings.DefaultPageSettings.Margins.Top = (int)pd.PrinterSettings.DefaultPageSettings.HardMarginY;
                pd.PrinterSettings.DefaultPageSettings.Margins.Right = (int)pd.PrinterSettings.DefaultPageSettings.HardMarginX;
                pd.PrinterSettings.DefaultPageSettings.Margins.Left = (int)pd.PrinterSettings.DefaultPageSettings.HardMarginX;

                pd.PrintPage += (sender1, args) =>
                {
                    int leftMargin = args.MarginBounds.Width - args.MarginBounds.X;
                    int topMargin = args.MarginBounds.Height - args.MarginBounds.Y;

                    Rectangle r = new Rectangle
                    {
                        X = args.MarginBounds.X,
                        Y = args.MarginBounds.Y
                    };

                    if (image.Height <= topMargin && image.Width <= leftMargin)
                    {
                        r.Width = image.Width;
                        r.Height = image.Height;
                    }
                    else
                    {
                        var wRatio = (double)leftMargin / image.Width;
                        var hRatio = (double)topMargin / image.Height;

                        var ratio = Math.Min(wRatio, hRatio);

                        r.Width = (int)(image.Width * ratio);
                        r.Height = (int)(image.Height * ratio);
                    }

                    // use the bitmap to print the image on the page
                    args.Graphics.DrawImage(image, r);
                };

                // start printing
                pd.Print();
            }
        }

        public void CreateArcRouteScreenshot(ArcRoute route, IMapHost mapHost, Bitmap image)
        {
            // The start point is the begin position of the first section's arc. With no sections,
            // First throws InvalidOperationException.
            CreateScreenshotWithLableAndStartpoint(mapHost, image, route.Name, route.Sections.First().Arc.Begin.Position);
        }

        public void CreatePointRouteScreenshot(PointRoute route, IMapHost mapHost, Bitmap image)
        {
            CreateScreenshotWithLableAndStartpoint(mapHost, image, route.Name, route.First().Position);
        }

        /// <summary>
        /// Draws onto the passed bitmap in place. Nothing is returned and the image is not saved.
        /// </summary>
        private void CreateScreenshotWithLableAndStartpoint(IMapHost mapHost, Bitmap image, string label, LatLon startPoint)
        {
            Graphics gr = Graphics.FromImage(image);
            Font labelFont = new Font("Arial", 20, FontStyle.Bold);

            SizeF size = gr.MeasureString(label, labelFont);
            var brush = new SolidBrush(Color.FromArgb(200, Color.White));
            // The semi-opaque white panel sits at (100,20) and is 20 px wider and 26 px taller
            // than the label. The text at (110,35) is inset 10 px from the left and 15 px from the
            // top.
            gr.FillRectangle(brush, new RectangleF(100, 20, size.Width + 20, size.Height + 26));
            gr.DrawString(label, labelFont, Brushes.Black, new PointF(110, 35));

            // mapHost converts the geographic start point to pixel coordinates, so the marker
            // matches the map as the host currently shows it.
            Point startPixel = mapHost.Convert(startPoint);
            // A 30 px black dot centred on the start pixel, with "START" written 25 px to its
            // right.
            gr.FillEllipse(Brushes.Black, startPixel.X - 15, startPixel.Y - 15, 30, 30);
            gr.DrawString("START", labelFont, Brushes.Black, startPixel.X + 25, startPixel.Y - 10);
        }
    }
}
