/*
 * Writes clusters to a KML 2.2 file for map viewers. Each cluster can yield up to two folders: one
 * of line placemarks built from its arcs' nodes, and one of point placemarks at its collection
 * points. The two flags choose which folders are written, so with both false the file holds only
 * the document name.
 */
using zalnetec.awm.Transport;
using Zalnetec.Library.Extensions;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class KMLClusterExporter
    {
        public void Write(IEnumerable<Cluster> clusters, string filename, bool exportCollectionArcs, bool exportCollectionPoints)
        {
            // Encoding.UTF8 matches the encoding named in the XML declaration, so changing one
            // requires changing the other.
            using (StreamWriter writer = new StreamWriter(filename, false, Encoding.UTF8))
            {
                var filenameOnly = Path.GetFileNameWithoutExtension(filename);
                // File and cluster names are escaped before they go into the XML.
                var header = "<name>" + System.Security.SecurityElement.Escape(filenameOnly) + "</name>\r\n";


                //  File-Begin
                writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                writer.WriteLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
                writer.WriteLine("<Document>");
                writer.WriteLine(header);

                //  Groups (=Cluster)
                foreach (Cluster cluster in clusters)
                {
                    if (exportCollectionArcs)
                    {
                        writer.WriteLine("<Folder>");
                        writer.WriteLine("<name>" + System.Security.SecurityElement.Escape(cluster.Name) + " Sammelstrecken</name>"); ;
                        writer.WriteLine("<description></description>");

                        //  Write all arcs of a group
                        foreach (Transport.RoadNetworks.Arc arc in cluster.GetArcs())
                        {
                            //  Streckenabschnitt
                            writer.WriteLine("<Placemark>");
                            // Placemarks carry geometry only, with no name or description.
                            writer.WriteLine("<LineString>"); ;
                            writer.WriteLine("<altitudeMode>relativeToGround</altitudeMode>");
                            writer.WriteLine("<coordinates>");
                            // KML expects each tuple as longitude,latitude,altitude, and lines use
                            // a fixed altitude of 2 relative to the ground.
                            foreach (Node n in arc.GetAllNodes(true))
                            {
                                // The "\n" in the format plus WriteLine's own line break leave a
                                // blank line after each tuple. KML accepts this because it
                                // separates tuples by whitespace.
                                writer.WriteLine("{0},{1},2\n", n.Position.Lon.ToInvariantString(), n.Position.Lat.ToInvariantString());
                            }
                            writer.WriteLine("</coordinates>");
                            writer.WriteLine("</LineString>"); ;
                            writer.WriteLine("</Placemark>");
                        }

                        writer.WriteLine("</Folder>");
                    }

                    if (exportCollectionPoints)
                    {
                        writer.WriteLine("<Folder>");
                        writer.WriteLine("<name>" + System.Security.SecurityElement.Escape(cluster.Name) + " Sammelstellen</name>"); ;
                        writer.WriteLine("<description></description>");

                        //  Write all collection points of a group
                        foreach (Waste.CollectionPoints.CollectionPoint collectionPoint in cluster.CollectionPoints)
                        {
                            //  Sammelstelle
                            writer.WriteLine("<Placemark>");
                            writer.WriteLine("<Point>"); ;
                            writer.WriteLine("<altitudeMode>relativeToGround</altitudeMode>");
                            // Points use an altitude of 0 relative to the ground.
                            writer.WriteLine("<coordinates>{0},{1},{2}</coordinates>", collectionPoint.Position.Lon.ToInvariantString(), collectionPoint.Position.Lat.ToInvariantString(), 0);
                            writer.WriteLine("</Point>"); ;
                            writer.WriteLine("</Placemark>");
                        }

                        writer.WriteLine("</Folder>");
                    }
                }

                //  File-Ending
                writer.WriteLine("</Document>");
                writer.WriteLine("</kml>");
            }
        }
    }
}
