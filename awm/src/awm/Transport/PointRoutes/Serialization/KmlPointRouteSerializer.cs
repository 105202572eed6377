/*
 * Write makes a single pass over the route's points and keeps one state value: the type of the
 * most recent start or end marker. That value decides which open coordinate buffer each point
 * joins. When a marker closes a segment, the buffer's text moves into a list. Single collection
 * points are also collected into two separate lists. After the loop, each list is written out as
 * one folder, with one placemark per entry. The three style helpers define the ids that those
 * placemarks reference by styleUrl, so an id and its styleUrl must be changed together.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    /// <summary>
    /// Builds KML text by hand: lines between collection markers are grouped by side, and single
    /// collection points become placemarks.
    /// </summary>
    public class KmlPointRouteSerializer
    {
        /// <summary>
        /// An empty route still produces a complete document: the header, the name, the styles and
        /// five folders, each of them empty. Placemark coordinates use invariant formatting, so the
        /// decimal separator is a dot whatever the machine culture.
        /// </summary>
        public void Write(string filename, PointRoute route)
        {
            // No encoding is given, so StreamWriter writes UTF-8, which matches the declared XML
            // header.
            using (StreamWriter writer = new StreamWriter(filename, false))
            {
                // The route name is escaped before it is written into the XML.
                string name = string.Format("<name>{0}</name>\r\n", System.Security.SecurityElement.Escape(route.Name));

                writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                writer.WriteLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
                writer.WriteLine("<Document>");
                // The name string already ends in CRLF and WriteLine adds another, so a blank line
                // follows the name element; XML ignores it.
                writer.WriteLine(name);

                // These blocks define the style ids nocollectionLine, bothsidesLine, bothsidesCP,
                // rightsideLine and rightsideCP, which the styleUrl elements below refer to with a
                // leading '#'.
                writer.WriteLine(GetNoCollectionStyle());
                writer.WriteLine(GetBothSideStyle());
                writer.WriteLine(GetRightSideStyle());


                // The CP lists hold one "lon,lat,2" string per collection point. The other three
                // lists hold finished line segments, each one a multi-line coordinate block that
                // becomes its own LineString.
                List<String> bothsidesCP = new List<string>();
                List<String> rightsideCP = new List<string>();
                List<String> rightsides = new List<string>();
                List<String> bothsides = new List<string>();
                List<String> nocollection = new List<string>();

                // Each builder holds the segment of its kind that is still open, one "lon,lat,2"
                // tuple per line. Builders are cleared after their text is moved to a list, so
                // they can be reused for the next segment.
                StringBuilder rightsideSB = new StringBuilder();
                StringBuilder bothsidesSB = new StringBuilder();
                StringBuilder nocollectionSB = new StringBuilder(); 
                
                // The starting state is anything except the two start types, so points before the
                // first start go into the no-collection line.
                PointBaseType lastPointType = PointBaseType.WEGPUNKT;

                // creating lines
                foreach (PointRoutePoint p in route)
                {
                    // The current point is added to the line chosen by the previous marker; a
                    // start point is therefore still appended to the line before it, joining the
                    // sections.
                    if (lastPointType == PointBaseType.RECHTSSEITIG_BEGINN)
                    {
                        // KML coordinates are longitude, latitude, altitude, in that order; the
                        // altitude is fixed at 2.
                        rightsideSB.AppendFormat("{0},{1},2\n", p.Position.Lon.ToInvariantString(), p.Position.Lat.ToInvariantString());
                    }
                    else if (lastPointType == PointBaseType.BEIDSEITIG_BEGINN)
                    {
                        bothsidesSB.AppendFormat("{0},{1},2\n", p.Position.Lon.ToInvariantString(), p.Position.Lat.ToInvariantString());
                    }
                    else
                    {
                        nocollectionSB.AppendFormat("{0},{1},2\n", p.Position.Lon.ToInvariantString(), p.Position.Lat.ToInvariantString());
                    }

                    // Only start markers, collection ends and the two single collection types
                    // change state or lists. Turns, waypoints and other types only add a vertex to
                    // the current line.
                    switch (p.Type)
                    {
                        case PointBaseType.BEIDSEITIG_BEGINN:
                        case PointBaseType.RECHTSSEITIG_BEGINN:
                            // From here on, following points go into the buffer for this side
                            // until a SAMMLUNG_ENDE is reached.
                            lastPointType = p.Type;

                            // Reaching a start marker closes the current no-collection segment; a
                            // segment still open at the end of the route is written after the loop.
                            if (nocollectionSB.Length > 0)
                            {
                                nocollection.Add(nocollectionSB.ToString());
                                nocollectionSB.Clear();
                            }

                            break;

                        // Trace for the points S (BEIDSEITIG_BEGINN), A, E (SAMMLUNG_ENDE), F. S
                        // goes into the no-collection buffer, which is then flushed, and S also
                        // starts bothsidesSB. A and E are both added to bothsidesSB because the
                        // state is still BEIDSEITIG_BEGINN, and at E the line S-A-E is stored. F
                        // then opens a new no-collection buffer.
                        case PointBaseType.SAMMLUNG_ENDE:
                            // Likewise a collection section is written only when a collection end
                            // follows it; an unfinished one at the end is lost.
                            if (lastPointType == PointBaseType.BEIDSEITIG_BEGINN)
                            {
                                // Only the builder named by the current state is flushed. The
                                // ToString copy is stored before Clear, so the stored text is
                                // unaffected by the reset.
                                bothsides.Add(bothsidesSB.ToString());
                                bothsidesSB.Clear();
                            }
                            else if (lastPointType == PointBaseType.RECHTSSEITIG_BEGINN)
                            {
                                rightsides.Add(rightsideSB.ToString());
                                rightsideSB.Clear();
                            }

                            // After an end marker, later points go to the no-collection buffer, so
                            // the end point itself also starts the next no-collection segment.
                            lastPointType = PointBaseType.SAMMLUNG_ENDE;

                            break;

                        case PointBaseType.BEIDSEITIG:
                            // A collection point is listed here as a separate placemark while also
                            // having been added as a vertex of the current line above. The string
                            // has no trailing newline because each point placemark holds just this
                            // one tuple.
                            bothsidesCP.Add(string.Format("{0},{1},2", p.Position.Lon.ToInvariantString(), p.Position.Lat.ToInvariantString()));

                            break;
                        case PointBaseType.RECHTSSEITIG:
                            rightsideCP.Add(string.Format("{0},{1},2", p.Position.Lon.ToInvariantString(), p.Position.Lat.ToInvariantString()));

                            break;
                    }

                    // After the switch a start point is also added as the first vertex of its new
                    // section, so consecutive sections share that point.
                    if (p.Type == PointBaseType.RECHTSSEITIG_BEGINN)
                    {
                        rightsideSB.AppendFormat("{0},{1},2\n", p.Position.Lon.ToInvariantString(), p.Position.Lat.ToInvariantString());
                    }
                    else if (p.Type == PointBaseType.BEIDSEITIG_BEGINN)
                    {
                        bothsidesSB.AppendFormat("{0},{1},2\n", p.Position.Lon.ToInvariantString(), p.Position.Lat.ToInvariantString());
                    }
                }

                // This flushes the trailing stretch after the last collection end, or the whole
                // route if it contains no start marker.
                if (nocollectionSB.Length > 0)
                {
                    nocollection.Add(nocollectionSB.ToString());
                    nocollectionSB.Clear();
                }

                // Folder order is fixed: line folders first, then point folders.
                writer.WriteLine("<Folder>");
                // The folder names and descriptions are German display text that the viewer shows
                // in its layer tree; they are not referenced anywhere else.
                writer.WriteLine("<name>Streckenabschnitte ohne Sammlung</name>");
                writer.WriteLine("<description>Streckenabschnitte auf denen nicht gesammelt werden muss</description>");
                // Each stored segment becomes one LineString placemark, so a route split by
                // several collection sections gives several separate grey lines here.
                foreach (var item in nocollection)
                {
                    writer.WriteLine("<Placemark>");
                    writer.WriteLine("<styleUrl>#nocollectionLine</styleUrl>");
                    writer.WriteLine("<LineString>");
                    // With relativeToGround, the fixed third tuple value 2 is read as a height
                    // above terrain rather than above sea level.
                    writer.WriteLine("<altitudeMode>relativeToGround</altitudeMode>");
                    writer.WriteLine("<coordinates>");
                    // The item already ends with a newline and WriteLine adds CRLF. Coordinate
                    // tuples are separated by whitespace, so the extra line break does not change
                    // the parsed coordinates.
                    writer.WriteLine(item);
                    writer.WriteLine("</coordinates>");

                    writer.WriteLine("</LineString>");
                    writer.WriteLine("</Placemark>");
                }
                writer.WriteLine("</Folder>");

                writer.WriteLine("<Folder>");
                writer.WriteLine("<name>Beidseitige Streckenabschnitte</name>");
                writer.WriteLine("<description>Streckenabschnitte die beidseitig gesammelt werden</description>");
                // Both-sides segments use the blue line style defined in GetBothSideStyle.
                foreach (var item in bothsides)
                {
                    writer.WriteLine("<Placemark>");
                    writer.WriteLine("<styleUrl>#bothsidesLine</styleUrl>");
                    writer.WriteLine("<LineString>");
                    writer.WriteLine("<altitudeMode>relativeToGround</altitudeMode>");
                    writer.WriteLine("<coordinates>");
                    writer.WriteLine(item);
                    writer.WriteLine("</coordinates>");

                    writer.WriteLine("</LineString>");
                    writer.WriteLine("</Placemark>");
                }
                writer.WriteLine("</Folder>");

                writer.WriteLine("<Folder>");
                writer.WriteLine("<name>Rechtsseitige Streckenabschnitte</name>");
                writer.WriteLine("<description>Streckenabschnitte die rechtsseitig gesammelt werden</description>");
                // Right-side segments use the red line style defined in GetRightSideStyle.
                foreach (var item in rightsides)
                {
                    writer.WriteLine("<Placemark>");
                    writer.WriteLine("<styleUrl>#rightsideLine</styleUrl>");
                    writer.WriteLine("<LineString>");
                    writer.WriteLine("<altitudeMode>relativeToGround</altitudeMode>");
                    writer.WriteLine("<coordinates>");
                    writer.WriteLine(item);
                    writer.WriteLine("</coordinates>");

                    writer.WriteLine("</LineString>");
                    writer.WriteLine("</Placemark>");
                }
                writer.WriteLine("</Folder>");

                // creating collection points
                writer.WriteLine("<Folder>");
                writer.WriteLine("<name>Beidseitige Sammelpunkte</name>");
                writer.WriteLine("<description>Sammelpunkte die beidseitig gesammelt werden</description>");
                // Each single collection point becomes a Point placemark whose coordinates element
                // holds exactly one tuple, drawn with the blue paddle icon.
                foreach (var item in bothsidesCP)
                {
                    writer.WriteLine("<Placemark>");
                    writer.WriteLine("<styleUrl>#bothsidesCP</styleUrl>");
                    writer.WriteLine("<Point>");
                    writer.WriteLine("<altitudeMode>relativeToGround</altitudeMode>");
                    writer.WriteLine("<coordinates>");
                    writer.WriteLine(item);

                    writer.WriteLine("</coordinates>");
                    writer.WriteLine("</Point>");
                    writer.WriteLine("</Placemark>");
                }
                writer.WriteLine("</Folder>");

                writer.WriteLine("<Folder>");
                writer.WriteLine("<name>Rechtsseitige Sammelpunkte</name>");
                writer.WriteLine("<description>Sammelpunkte die rechtsseitig gesammelt werden</description>");
                // Right-side collection points use the red paddle icon style.
                foreach (var item in rightsideCP)
                {
                    writer.WriteLine("<Placemark>");
                    writer.WriteLine("<styleUrl>#rightsideCP</styleUrl>");
                    writer.WriteLine("<Point>");
                    writer.WriteLine("<altitudeMode>relativeToGround</altitudeMode>");
                    writer.WriteLine("<coordinates>");
                    writer.WriteLine(item);

                    writer.WriteLine("</coordinates>");
                    writer.WriteLine("</Point>");
                    writer.WriteLine("</Placemark>");
                }
                writer.WriteLine("</Folder>");

                // The Document and kml elements opened at the start are closed last; the using
                // block then flushes and closes the file.
                writer.WriteLine("</Document>");
                writer.WriteLine("</kml>");
            }
        }

        /// <summary>
        /// Each helper returns a finished XML fragment built with AppendLine, so it ends in a
        /// newline before Write adds its own.
        /// </summary>
        private static string GetNoCollectionStyle()
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("<Style id=\"nocollectionLine\">");
            s.AppendLine("<LineStyle>");
            // KML colors are aabbggrr, so ff999999 is opaque grey.
            s.AppendLine("<color>ff999999</color>");
            // KML line width is given in pixels, so segments are drawn three pixels wide
            // regardless of zoom.
            s.AppendLine("<width>3</width>");
            s.AppendLine("</LineStyle>");
            s.AppendLine("<PolyStyle>");
            s.AppendLine("<color>ff999999</color>");
            s.AppendLine("<width>3</width>");
            s.AppendLine("</PolyStyle>");
            s.AppendLine("</Style>");

            return s.ToString();
        }

        /// <summary>
        /// This helper holds two styles for the both-sides case: an icon style for single points
        /// and a line style for segments.
        /// </summary>
        private static string GetBothSideStyle()
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("<Style id=\"bothsidesCP\">");
            s.AppendLine("<IconStyle>");
            // The icon is a public Google Maps paddle image, so a viewer needs network access to
            // show it and may fall back to a default marker without it.
            s.AppendLine("<Icon><href>http://maps.google.com/mapfiles/kml/paddle/blu-blank.png</href></Icon>");
            s.AppendLine("</IconStyle>");
            s.AppendLine("</Style>");

            s.AppendLine("<Style id=\"bothsidesLine\">");
            s.AppendLine("<LineStyle>");
            // In aabbggrr order ffff0000 is opaque blue.
            s.AppendLine("<color>ffff0000</color>");
            s.AppendLine("<width>3</width>");
            s.AppendLine("</LineStyle>");
            s.AppendLine("<PolyStyle>");
            s.AppendLine("<color>ffff0000</color>");
            s.AppendLine("<width>3</width>");
            s.AppendLine("</PolyStyle>");
            s.AppendLine("</Style>");

            return s.ToString();
        }

        /// <summary>
        /// This helper mirrors GetBothSideStyle with the right-side ids and a red icon and line.
        /// </summary>
        private static string GetRightSideStyle()
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("<Style id=\"rightsideCP\">");
            s.AppendLine("<IconStyle>");
            s.AppendLine("<Icon><href>http://maps.google.com/mapfiles/kml/paddle/red-blank.png</href></Icon>");
            s.AppendLine("</IconStyle>");
            s.AppendLine("</Style>");

            s.AppendLine("<Style id=\"rightsideLine\">");
            s.AppendLine("<LineStyle>");
            // In aabbggrr order ff0000ff is opaque red.
            s.AppendLine("<color>ff0000ff</color>");
            s.AppendLine("<width>3</width>");
            s.AppendLine("</LineStyle>");
            s.AppendLine("<PolyStyle>");
            s.AppendLine("<color>ff0000ff</color>");
            s.AppendLine("<width>3</width>");
            s.AppendLine("</PolyStyle>");
            s.AppendLine("</Style>");

            return s.ToString();
        }

    }
}
