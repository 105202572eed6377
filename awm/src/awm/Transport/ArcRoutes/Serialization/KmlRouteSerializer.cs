using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace zalnetec.awm.Transport.ArcRoutes.Serialization
{
    /// <summary>
    /// Writes an arc route as KML: the course as one line (collected sections and connections in
    /// separate styles) and, optionally, the collected collection points as placemarks.
    /// </summary>
    public class KmlRouteSerializer
    {
        public void Write(ArcRoute route, string filename, bool writeRoute, bool writeCollectionPoints, bool writeAltitude)
        {
            using (var writer = new StreamWriter(filename, false, Encoding.UTF8))
            {
                writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                writer.WriteLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
                writer.WriteLine("<Document>");
                writer.WriteLine("<name>{0}</name>", SecurityElement.Escape(route.Name));
                writer.WriteLine("<Style id=\"collection\"><LineStyle><color>ff0000ff</color><width>4</width></LineStyle></Style>");
                writer.WriteLine("<Style id=\"connection\"><LineStyle><color>ffff0000</color><width>2</width></LineStyle></Style>");

                if (writeRoute)
                {
                    // Consecutive sections with the same demand form one line.
                    var run = new List<ArcRouteSection>();
                    foreach (var section in route.Sections)
                    {
                        if (run.Count > 0 && run[0].Demand != section.Demand)
                        {
                            WriteLine(writer, run, writeAltitude);
                            run.Clear();
                        }
                        run.Add(section);
                    }
                    if (run.Count > 0) WriteLine(writer, run, writeAltitude);
                }

                if (writeCollectionPoints)
                {
                    foreach (var cp in GetCollectionPoints(route))
                    {
                        writer.WriteLine("<Placemark><name>{0}</name><Point><coordinates>{1},{2}</coordinates></Point></Placemark>",
                            SecurityElement.Escape(cp.ToString()), cp.Position.Lon.ToInvariantString(), cp.Position.Lat.ToInvariantString());
                    }
                }

                writer.WriteLine("</Document>");
                writer.WriteLine("</kml>");
            }
        }

        private static void WriteLine(StreamWriter writer, List<ArcRouteSection> sections, bool writeAltitude)
        {
            writer.WriteLine("<Placemark><styleUrl>#{0}</styleUrl><LineString>{1}<coordinates>", sections[0].Demand ? "collection" : "connection",
                writeAltitude ? "<altitudeMode>absolute</altitudeMode>" : "");
            foreach (var section in sections)
            {
                foreach (var node in section.GetAllNodes())
                {
                    writer.Write(node.Position.Lon.ToInvariantString() + "," + node.Position.Lat.ToInvariantString());
                    if (writeAltitude) writer.Write("," + (node.Altitude ?? 0).ToInvariantString());
                    writer.Write(" ");
                }
            }
            writer.WriteLine("</coordinates></LineString></Placemark>");
        }

        /// <summary>
        /// The collection points of the cluster the route belongs to, in route order; none when the
        /// route belongs to no loaded cluster.
        /// </summary>
        private static IEnumerable<CollectionPoint> GetCollectionPoints(ArcRoute route)
        {
            foreach (var scenario in Impl.Instance.Resources.GetAll<Scenario>(null))
            {
                foreach (var clustering in scenario.Clusterings)
                {
                    var cluster = clustering.Clusters.FirstOrDefault(c => c.Route == route);
                    if (cluster != null)
                        return route.GetCollectionPoints(scenario, cluster);
                }
            }
            return Enumerable.Empty<CollectionPoint>();
        }
    }
}
