using System.IO;
using System.Text;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Planning.Tours;

namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    /// <summary>
    /// Serializer für PointRoutes. Dient zum serialisieren von 
    /// </summary>
    public class CsvPointRouteSerializer
    {
        /// <summary>
        /// Schreibt eine  PointRoute
        /// </summary>
        /// <param name="filename">Der Name einer zu erstellenden Datei</param>
        /// <param name="route">Die zu schreibende Route</param>
        public void Write(string filename, PointRoute route)
        {
            // The writer overwrites any existing file and writes UTF-8, matching the encoding Read
            // expects.
            using(StreamWriter w = new StreamWriter(filename, false, Encoding.UTF8))
            {
                // Routenname schreiben
                w.WriteLine(route.Name);
                // Tour schreiben
                w.WriteLine(route.Tour.ToStringIfNotNull());
                // push all points to file
                foreach(PointRoutePoint p in route)
                {
                    // Coordinates use German number formatting, so Read must parse them the same
                    // way; a comment containing a semicolon would split into extra fields on
                    // reading.
                    w.WriteLine(string.Format("{0};{1};{2};{3}", p.Position.Lat.ToGermanString(), p.Position.Lon.ToGermanString(), p.Type.ToString(), p.Comment));
                }
            }
        }

        /// <summary>
        /// Liest eine PointRoute 
        /// </summary>
        /// <param name="filename">Der vollständige Dateiname</param>
        /// <param name="resources">Die Ressourcen zum laden der Tour</param>
        public PointRoute Read(string filename, ResourceManager resources)
        {
            PointRoute route = null;

            using(StreamReader r = new StreamReader(filename, Encoding.UTF8))
            {
                route = new PointRoute();
                // Name einlesen
                route.Name = r.ReadLine();
                // Tour laden
                route.Tour = resources.Get<Tour>(r.ReadLine());

                string line = null;
                while((line = r.ReadLine()) != null)
                {
                    if(!string.IsNullOrEmpty(line))
                    {
                        // Empty fields are removed, so an empty comment simply yields three
                        // fields.
                        string[] splitted = line.Split(new char[] { ';' }, Zalnetec.Library.Extensions.StringSplitExtendedOptions.RemoveEmptyEntries);
                        // Lines with fewer than three fields are skipped silently.
                        if(splitted.Length >= 3)
                        {
                            PointRoutePoint p = new PointRoutePoint();
                            double lat = splitted[0].ToDouble();
                            double lon = splitted[1].ToDouble();
                            p.Position = new Zennetia.SyraLor.LatLon(lat, lon);
                            // An unknown type name makes Enum.Parse throw, which aborts the whole
                            // read.
                            p.Type = (PointBaseType)System.Enum.Parse(typeof(PointBaseType), splitted[2]);

                            // With more than four fields, for example when the comment held a
                            // semicolon, the comment is not read at all.
                            if(splitted.Length == 4)
                            {
                                p.Comment = splitted[3];
                            }

                            route.Add(p);
                        }
                    }
                }
            }

            return route;
        }
    }
}
