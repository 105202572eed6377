/*
 * Writes a point route into a password-protected zip archive for import into the AMR forecast, in
 * one of two text layouts. Both public writers take the same steps. They check that a tour is
 * assigned, strip non-ASCII characters from the given name, write the text to a file of that name
 * in the temp folder, pack that file into the archive at fullFilename and delete the temp file.
 * The stripped name is used as the temp file name and the archive entry name, and it is part of
 * the archive password. WritePointRouteVersion2900 differs only in a header block written ahead of
 * the point lines.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Xml;
using Ionic.Zip;
using zalnetec.awm.Planning.Tours;


namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    /// <summary>
    /// Serializer für Pointroutes. Erstellt AMR .zip-files 
    /// </summary>
    public class AmrPointRouteSerializer
    {
        /// <summary>
        /// Gibt den Namen des Containments zurück
        /// </summary>
        /// <param name="type">Der Sammeltyp der Kante</param>
        /// <returns></returns>
        private string Convert(zalnetec.awm.Transport.RoadNetworks.ArcType type)
        {
            // Maps the two shown collection sides to their export names; every other ArcType value
            // throws.
            switch (type)
            {
                case zalnetec.awm.Transport.RoadNetworks.ArcType.RightSide:
                    return "RightSide";
                case zalnetec.awm.Transport.RoadNetworks.ArcType.BothSides:
                    return "BothSides";
                default:
                    throw new Exception("Der CollectionType " + type.ToString() + " wird nicht unterstützt");
            }
        }

        /// <summary>
        /// Schreibt ein File welches in die Prognose auf den AMR importiert wird.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="fullFilename"></param>
        /// <param name="filename"></param>
        public void WritePointRouteVersion(PointRoute route, string fullFilename, string filename)
        {
            // Checked before anything is written, so a route without a tour leaves no temp file
            // and no archive.
            if (route.Tour == null)
            {
                throw new Exception("Der Route ist keine Tour zugeordnet.");
            }

            // Removes every character above U+007F, e.g. "Tour_Müll.txt" becomes "Tour_Mll.txt";
            // all later steps use the stripped name.
            filename = Regex.Replace(filename, @"[^\u0000-\u007F]", string.Empty);
            // StreamWriter opens this path for create, so an existing temp file of the same name
            // is overwritten.
            string filePath = Path.Combine(Path.GetTempPath(), filename);

            using (StreamWriter writer = new StreamWriter(filePath))
            {
                // First line holds only the route name followed by a semicolon.
                writer.WriteLine(string.Format("{0};", route.Name));

                foreach (PointRoutePoint point in route)
                {
                    string popup = "";

                    if (point.IsPopup)
                        popup = "popup";

                    // One line per point in route order: the numeric value of the point type,
                    // latitude and longitude via ToInvariantString(5), the comment as is, then
                    // "popup" or nothing. Each field is closed by a semicolon, so a popup point
                    // gives "<type>;<lat>;<lon>;<comment>;popup;".
                    writer.WriteLine(string.Format("{0};{1};{2};{3};{4};", ((int)point.Type).ToString(), point.Position.Lat.ToInvariantString(5), point.Position.Lon.ToInvariantString(5), point.Comment, popup.ToString()));
                }

                // The file must be fully written and closed before the zip step reads it from
                // disk.
                writer.Flush();
                writer.Close();
            }

            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "amr_" + filename;
                // An empty directory path puts the entry at the archive root under its file name.
                zip.AddFile(filePath, "");
                zip.Save(fullFilename);
            }

            // Removes the temp file once the archive has been saved.
            File.Delete(filePath);
        }

        /// <summary>
        /// Schreibt ein File welches in die Prognose auf den AMR importiert wird. VERSION=2900
        /// </summary>
        /// <param name="route"></param>
        /// <param name="fullFilename"></param>
        /// <param name="filename"></param>
        public void WritePointRouteVersion2900(PointRoute route, string fullFilename, string filename)
        {
            if (route.Tour == null)
            {
                throw new Exception("Der Route ist keine Tour zugeordnet.");
            }

            filename = Regex.Replace(filename, @"[^\u0000-\u007F]", string.Empty);
            string filePath = Path.Combine(Path.GetTempPath(), filename);

            using (StreamWriter writer = new StreamWriter(filePath))
            {
                // Header block of KEY=value lines without semicolons: version, route name, tour
                // and its two fractions, followed by the same point lines as the plain layout.
                writer.WriteLine(string.Format("VERSION={0}", "2900"));
                writer.WriteLine(string.Format("ROUTE={0}", route.Name));
                // Tour is known to be non-null from the check above; the fraction values are not
                // covered by that check.
                writer.WriteLine(string.Format("TOUR={0}", route.Tour.ToStringIfNotNull()));
                writer.WriteLine(string.Format("FIRST_FRACTION={0}", route.Tour.FirstFraction.ToStringIfNotNull()));
                writer.WriteLine(string.Format("SECOND_FRACTION={0}", route.Tour.SecondFraction.ToStringIfNotNull()));

                foreach (PointRoutePoint point in route)
                {
                    string popup = "";

                    if (point.IsPopup)
                        popup = "popup";

                    // Point lines are identical to those of WritePointRouteVersion.
                    writer.WriteLine(string.Format("{0};{1};{2};{3};{4};", ((int)point.Type).ToString(), point.Position.Lat.ToInvariantString(5), point.Position.Lon.ToInvariantString(5), point.Comment, popup.ToString()));
                }

                writer.Flush();
                writer.Close();
            }

            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "amr_" + filename;
                zip.AddFile(filePath, "");
                zip.Save(fullFilename);
            }

            File.Delete(filePath);
        }

    }
}
