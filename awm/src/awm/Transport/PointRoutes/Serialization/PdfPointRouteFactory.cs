/*
 * Renders a route's info booklet as a PDF. It sets margins, metadata and paragraph styles and, if
 * an image path is given, adds a map section with the image scaled to fit. Then a portrait section
 * gets a table with one row per commented pickup entry, and the rendered document is saved to
 * filepath. The map section's orientation follows the image's shape: landscape when wider than
 * tall.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using PdfSharpCore.Utils;
using System;
using System.IO;

using Orientation = MigraDocCore.DocumentObjectModel.Orientation;

namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    public class PdfPointRouteFactory
    {
        /// <summary>
        /// Centimetres, matching the centimetre margin they are combined with below.
        /// </summary>
        public static readonly double A4PageWidth = 21;

        public static readonly double A4PageHeight = 29.7;

        public void WritePointRouteInfoDocument(string filepath, PointRoute route, string imgFilePath, bool preferCollectionPointPickupPointDescription)
        {
            var doc = new Document();
            doc.DefaultPageSetup.Orientation = Orientation.Portrait;

            // Later code reads margin.Value as centimetres to compute the printable area, which
            // holds only because this Unit is created in centimetres.
            var margin = new Unit(1.2, UnitType.Centimeter);
            doc.DefaultPageSetup.BottomMargin = margin;
            doc.DefaultPageSetup.TopMargin = margin;
            doc.DefaultPageSetup.LeftMargin = margin;
            doc.DefaultPageSetup.RightMargin = margin;

            var titel = $"Tourenmappe: {route.Name}";
            doc.Info.Title = titel;
            doc.Info.Subject = titel;
            doc.Info.Author = "zalnetec GmbH - PRISATRA awm";

            var style = doc.Styles["Normal"];
            style.Font.Name = "Verdana";
            style.Font.Color = new MigraDocCore.DocumentObjectModel.Color(39, 39, 39);
            style.ParagraphFormat.AddTabStop("6cm", TabAlignment.Left);
            style.ParagraphFormat.LineSpacingRule = LineSpacingRule.OnePtFive;

            var styleAddress = doc.Styles.AddStyle("Address", "Normal");
            styleAddress.Font.Name = "Verdana";
            styleAddress.Font.Size = new Unit(8);
            styleAddress.Font.Color = new MigraDocCore.DocumentObjectModel.Color(39, 39, 39);
            styleAddress.ParagraphFormat.LineSpacingRule = LineSpacingRule.Single;

            var mapimgStyle = doc.Styles.AddStyle("MapImg", "Normal");
            mapimgStyle.ParagraphFormat.LineSpacingRule = LineSpacingRule.Single;

            var styleHeadline = doc.Styles["Heading1"];
            styleHeadline.Font.Name = "Verdana";
            styleHeadline.Font.Size = new Unit(12);
            styleHeadline.Font.Bold = true;
            styleHeadline.Font.Color = new MigraDocCore.DocumentObjectModel.Color(39, 39, 39);

            // A null, empty or missing path leaves out the map section instead of failing.
            var hasImage = !string.IsNullOrEmpty(imgFilePath) && File.Exists(imgFilePath);
            if (hasImage)
            {
                var section = doc.AddSection();
                var par = doc.LastSection.AddParagraph();
                par.Style = "MapImg";
                par.AddFormattedText("Übersichtskarte", "Heading1");

                float bmpSourceWidth;
                float bmpSourceHeight;

                float dpiX;
                float dpiY;

                // System.Drawing only supplies pixel size and resolution here; MigraDocCore loads
                // the file again below.
                using (var image = System.Drawing.Image.FromFile(imgFilePath))
                {
                    bmpSourceWidth = image.Width;
                    bmpSourceHeight = image.Height;
                    dpiX = image.HorizontalResolution;
                    dpiY = image.VerticalResolution;
                }

                // MigraDocCore reads images through an image source that has to be chosen once.
                if (ImageSource.ImageSourceImpl == null)
                    ImageSource.ImageSourceImpl = new ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
                var img = par.AddImage(ImageSource.FromFile(imgFilePath));
                // Pixels divided by dots per inch give inches, which are then converted to
                // centimetres. For example, 2400 px at 300 dpi is 8 inches, about 20.32 cm.
                var imgWidth = Unit.FromInch(bmpSourceWidth / dpiX).Centimeter;
                var imgHeight = Unit.FromInch(bmpSourceHeight / dpiY).Centimeter;

                double maxImgWidth;
                double maxImgHeight;
                // A wider-than-tall image gets a landscape section with swapped limits. With the
                // 1.2 cm margin the box is 29.7-2.4=27.3 cm wide and 21-2.4=18.6 cm high; portrait
                // is the reverse.
                if (imgWidth > imgHeight)
                {
                    maxImgWidth = A4PageHeight - (2 * margin.Value);
                    maxImgHeight = A4PageWidth - (2 * margin.Value);

                    section.PageSetup.Orientation = Orientation.Landscape;
                }
                else
                {
                    maxImgWidth = A4PageWidth - (2 * margin.Value);
                    maxImgHeight = A4PageHeight - (2 * margin.Value);

                    section.PageSetup.Orientation = Orientation.Portrait;
                }
                

                // When both sides overflow, only the side with the larger overflow ratio is set,
                // and the locked aspect ratio scales the other. An image of 40x30 cm in landscape
                // gives 40/27.3≈1.47 against 30/18.6≈1.61, so the height is set to 18.6 cm.
                if (imgWidth > maxImgWidth && imgHeight > maxImgHeight)
                {
                    img.LockAspectRatio = true;
                    if (imgWidth / maxImgWidth > imgHeight / maxImgHeight)
                    {
                        // width more limited
                        img.Width = $"{maxImgWidth}cm";
                    }
                    else
                    {
                        // height more limited
                        img.Height = $"{maxImgHeight}cm";
                    }
                }
                else if (imgWidth > maxImgWidth)
                {
                    img.LockAspectRatio = true;
                    img.Width = $"{maxImgWidth}cm";
                }
                else if (imgHeight > maxImgHeight)
                {
                    img.LockAspectRatio = true;
                    img.Height = $"{maxImgHeight}cm";
                }
            }

            // The info table always starts in its own portrait section, after the map page if one
            // was added.
            var infoSection = doc.AddSection();
            infoSection.PageSetup.Orientation = Orientation.Portrait;

            var infoParagraph = doc.LastSection.AddParagraph();
            infoParagraph.AddFormattedText("Abholinformationen", "Heading1");

            var table = doc.LastSection.AddTable();
            table.Style = "Table";
            table.Borders.Visible = false;
            table.Rows.LeftIndent = new Unit(0);

            double lenDescriptionNumColumns = 1;
            double lenDescriptionCityBindingColumns = 5;
            double lenStreetColumns = 5;
            table.AddColumn(new Unit(lenDescriptionNumColumns, UnitType.Centimeter));
            table.AddColumn(new Unit(lenDescriptionCityBindingColumns, UnitType.Centimeter));
            table.AddColumn(new Unit(lenStreetColumns, UnitType.Centimeter));

            // The fourth column takes the printable width left after the 11 cm of fixed columns; a
            // 21 cm page with 1.2 cm margins would leave 21-2.4-11=7.6 cm.
            var mainWidth = doc.DefaultPageSetup.PageWidth.Centimeter - doc.DefaultPageSetup.LeftMargin.Centimeter - doc.DefaultPageSetup.RightMargin.Centimeter;
            var lenDescriptionColumns = new Unit(mainWidth - lenDescriptionNumColumns - lenDescriptionCityBindingColumns - lenStreetColumns, UnitType.Centimeter);
            table.AddColumn(lenDescriptionColumns);

            // Data rows use 1.25 times this height, see WriteRow.
            uint rowHeight = 16;

            var headerRow = table.AddRow();
            // Marks the row as the table header, repeated on every page the table spans.
            headerRow.HeadingFormat = true;
            headerRow.Height = rowHeight;
            headerRow.Format.Alignment = ParagraphAlignment.Left;
            headerRow.Format.Font.Bold = true;
            headerRow.Borders.Top.Visible = true;
            headerRow.Borders.Bottom.Visible = true;
            
            headerRow.Cells[0].AddParagraph("#");
            headerRow.Cells[1].AddParagraph("ORT");
            headerRow.Cells[2].AddParagraph("STRASSE");
            headerRow.Cells[3].AddParagraph("KOMMENTAR");

            // Counts only written rows, so the numbering has no gaps for skipped points.
            int rowNb = 0;
            foreach (var point in route)
            {
                var street = "";
                var street_nb = "";
                var city = "";
                var comment = point.Comment;

                // A point with collection points can give one row per collection point, each with
                // that point's address, while comment starts as the route point's own comment.
                if (point.CollectionPoints != null && point.CollectionPoints.Count > 0)
                {
                    foreach (var collectionPoint in point.CollectionPoints)
                    {
                        street = collectionPoint.Address.Street;
                        street_nb = collectionPoint.Address.Housenumber;
                        city = collectionPoint.Address.City;

                        // When preferred and present, the pickup description replaces the comment.
                        // The replacement carries over to later collection points of the same
                        // route point that lack a description.
                        if (preferCollectionPointPickupPointDescription && !string.IsNullOrEmpty(collectionPoint.PickupPointDescription))
                        {
                            comment = collectionPoint.PickupPointDescription;
                        }

                        // Rows are written only when there is text, so entries without comment or
                        // description do not appear.
                        if (!string.IsNullOrEmpty(comment))
                        {
                            WriteRow(table, rowHeight, ++rowNb, street, street_nb, city, comment);
                        }
                    }
                }
                else
                {
                    // Without collection points, the street, number and city cells stay empty;
                    // only the row number and comment are filled.
                    if (!string.IsNullOrEmpty(comment))
                    {
                        WriteRow(table, rowHeight, ++rowNb, street, street_nb, city, comment);
                    }
                }
            }

            // The true argument requests Unicode text output from the renderer.
            var rend = new PdfDocumentRenderer(true) { Document = doc };
            rend.RenderDocument();
            rend.Save(filepath);
        }

        private void WriteRow(Table table, uint rowHeight, int rowNb, string street, string housenumber, string city, string text)
        {
            var row = table.AddRow();
            row.Height = rowHeight * 1.25;
            row.VerticalAlignment = VerticalAlignment.Top;
            row.TopPadding = new Unit(0.2, UnitType.Centimeter);
            row.Borders.Bottom.Visible = true;

            row.Cells[0].AddParagraph(rowNb.ToString());
            row.Cells[1].AddParagraph(city);
            // Street and house number share one cell, separated by a space, so two empty values
            // leave a single space.
            row.Cells[2].AddParagraph(string.Format("{0} {1}", street, housenumber));
            row.Cells[3].AddParagraph(text);
        }
    }
}
