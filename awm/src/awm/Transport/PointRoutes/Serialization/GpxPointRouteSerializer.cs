/*
 * Writes a point route as a GPX 1.1 document with one waypoint per point, in route order. Only
 * latitude and longitude are written; point types and comments are left out. An empty route gives
 * a gpx root without waypoints.
 */
using Zalnetec.Library.Extensions;
using System.Xml;

namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    /// <summary>
    /// Serializer für PointRoutes.
    /// </summary>
    public class GpxPointRouteSerializer
    {

        /// <summary>
        /// Schreibt eine  PointRoute
        /// </summary>
        /// <param name="pointroute">Die zu schreibende Route</param>
        /// <param name="filename">Der Name einer zu erstellenden Datei</param>
        public void Write(PointRoute pointroute, string filename)
        {
            var doc = new XmlDocument();
            {
                var root = doc.CreateElement("gpx");

                var version = doc.CreateAttribute("version");
                version.Value = "1.1";
                root.Attributes.Append(version);

                var creator = doc.CreateAttribute("creator");
                creator.Value = "PRISATRA system";
                root.Attributes.Append(creator);

                // The root is attached only after its attributes are set; the waypoints are then
                // added to it one by one.
                doc.AppendChild(root);

                foreach (var item in pointroute)
                {
                    var element = doc.CreateElement("wpt");

                    var lat = doc.CreateAttribute("lat");
                    // ToInvariantString is called without a digit count here, unlike the AMR
                    // writer.
                    lat.Value = item.Position.Lat.ToInvariantString();
                    element.Attributes.Append(lat);

                    var lon = doc.CreateAttribute("lon");
                    lon.Value = item.Position.Lon.ToInvariantString();
                    element.Attributes.Append(lon);

                    root.AppendChild(element);
                }

                // XmlDocument.Save creates the file, overwriting any existing file at that path.
                doc.Save(filename);
            }
        }
    }
}
