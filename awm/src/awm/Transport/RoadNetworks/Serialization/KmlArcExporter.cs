/*
 * Writes arcs as a KML document, with one Placemark and LineString per arc inside a single folder
 * named after the file. Whether altitude is used is decided once for the whole file: if any node
 * of any arc has an altitude, every line uses absolute mode.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Transport.RoadNetworks.Serialization
{
    public class KmlArcExporter
    {
        public void Write(string filename, IEnumerable<Arc> arcs)
        {
            // Materialises the sequence because it is enumerated twice, first for the altitude
            // check and then for writing.
            arcs = arcs.ToList();
            bool withAltitude = arcs.SelectMany(a => a.GetAllNodes(true)).Any(n => n.Altitude != null);
            using (StreamWriter wr = new StreamWriter(filename, false, Encoding.UTF8))
            {
                // The file name without extension is XML-escaped so that characters such as & or <
                // do not break the document.
                string name = String.Format("<name>{0}</name>\r\n", System.Security.SecurityElement.Escape(Path.GetFileNameWithoutExtension(filename)));
                wr.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                wr.WriteLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
                wr.WriteLine("<Document>");
                wr.WriteLine(name);
                wr.WriteLine("<Folder>");
                wr.WriteLine("<name>Streckenabschnitte</name>");
                wr.WriteLine("<description></description>");
                foreach (Arc arc in arcs)
                {
                    wr.WriteLine("<Placemark>");
                    wr.WriteLine("<LineString>");
                    wr.WriteLine("<altitudeMode>" + (withAltitude ? "absolute" : "relativeToGround") + "</altitudeMode>");
                    wr.WriteLine("<coordinates>");
                    foreach (Node node in arc.GetAllNodes(true))
                    {
                        // KML wants longitude before latitude, and invariant formatting keeps a
                        // dot as the decimal separator. Without altitudes a fixed height of 2 is
                        // written relative to ground; in absolute mode, a node without altitude
                        // gets an empty third value.
                        wr.WriteLine("{0},{1},{2}\n", node.Position.Lon.ToInvariantString(),
                            node.Position.Lat.ToInvariantString(),
                            withAltitude ? node.Altitude?.ToInvariantString() : "2");
                    }
                    wr.WriteLine("</coordinates>");
                    wr.WriteLine("</LineString>");
                    wr.WriteLine("</Placemark>");

                }
                wr.WriteLine("</Folder>");

                wr.WriteLine("</Document>");
                wr.WriteLine("</kml>");

            }

        }
    }
}
