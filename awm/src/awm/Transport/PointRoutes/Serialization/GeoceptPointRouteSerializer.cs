/*
 * Writes a point route as a semicolon-separated text file for the GeoCept route display. Write
 * frames the points with two extra lines: the first point again as SECTION_START before all
 * points, and the last point again as SECTION_END after them. A route of n points therefore gives
 * a header plus n + 2 data lines. Serialize turns one point into a line, using either the type
 * given by the caller or one derived from the point's own type and comment.
 */
using System;
using System.IO;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    /// <summary>
    /// Erstellt ein Textfile für das RoutenDisplay GeoCept.Booster hierzu die CSV Datei erstellen
    /// Das ZIP File mit Pointrouten file und Tourentexte devinieren in den Einstellungen RoutenDisplay -> Routenexport -> Zipdatei (Betriebsradius) 
    /// </summary>
    public class GeoceptPointRouteSerializer
    {
        public void Write(PointRoute route, string filename)
        {
            // Rejected because the start and end lines need a first and a last point.
            if(route.Count == 0)
            {
                throw new ArgumentException("Es wurde eine leere Route übergeben.", "route");
            }

            // Encoding.Default, so the bytes written for umlauts depend on the runtime and the
            // system code page.
            using(StreamWriter w = new StreamWriter(filename, false, System.Text.Encoding.Default))
            {
                // TourName and TourDesc are filled with the route name and description on every
                // data line.
                w.WriteLine("PointType;Lat;Long;HeaderText;DescText;TourName;TourDesc;");


                // Geocept will die Route vollkommen eindeutig identifizieren in dem es Start und Endkoordinaten für die komplette 
                // Route erhält

                PointRoutePoint first = new PointRoutePoint(route.First());
                // Passing SECTION_START skips the type mapping in Serialize, so this line never
                // has a description text, even if the point has a comment.
                w.WriteLine(Serialize(first, route.Id.ToString(), route.Name, route.Description, GeoceptPointType.SECTION_START));

                // Every point in order, including the first and last ones again, each with its
                // mapped type.
                for(int i=0; i<route.Count; i++)
                {
                    w.WriteLine(Serialize(route[i], route.Id.ToString(), route.Name, route.Description));
                }

                PointRoutePoint last = new PointRoutePoint(route.Last());
                w.WriteLine(Serialize(last, route.Id.ToString(), route.Name, route.Description, GeoceptPointType.SECTION_END));
            }
        }


        /// <summary>
        /// Builds "type;lat;lon;header;desc;tourname;tourdesc;"; the header text is empty on every
        /// line.
        /// </summary>
        private string Serialize(PointRoutePoint p, string tourId, string tourname, string tourdesc, GeoceptPointType? pointType = null)
        {
            string headerText = "";
            string descText = "";

            // GeoCept kennt für einen alleinseitigen endpunkt keinen Marker, daher die
            // impliziten Typen vorher überprüfen.
            if (!pointType.HasValue)
            {
                // Only the default branch writes the point's own comment; e.g. a WENDEN point
                // gives "<DRIVE_UTURN value>;lat;lon;;;name;desc;".
                switch (p.Type)
                {
                    case PointBaseType.WENDEN:
                        pointType = GeoceptPointType.DRIVE_UTURN;
                        break;

                    case PointBaseType.LINKSABBIEGEN:
                        pointType = GeoceptPointType.TURN_LEFT;
                        break;

                    case PointBaseType.RECHTSABBIEGEN:
                        pointType = GeoceptPointType.TURN_RIGHT;
                        break;

                    case PointBaseType.RECHTSSEITIG:
                        pointType = GeoceptPointType.CONTAINER;
                        break;

                    case PointBaseType.BEIDSEITIG:
                        pointType = GeoceptPointType.CONTAINER;
                        break;
                    // Reverse points become info markers with a fixed quoted description in place
                    // of their comment.
                    case PointBaseType.RÜCKWÄRTS:
                        pointType = GeoceptPointType.INFO;
                        descText = "\"Beginn Rückwärtsfahrt\"";
                        break;
                    case PointBaseType.VORWÄRTS:
                        pointType = GeoceptPointType.DRIVE_FORWARD;
                        break;

                    default:
                        // Keine Richtungsinformation vorhanden
                        if (String.IsNullOrEmpty(p.Comment))
                        {
                            // A point with no direction meaning and no comment is a plain GPS
                            // point; with a comment it becomes INFO, and the comment is written in
                            // double quotes.
                            pointType = GeoceptPointType.GPS;
                        }
                        else
                        {
                            pointType = GeoceptPointType.INFO;
                            descText = "\"" + p.Comment + "\"";
                        }

                        break;
                }
            }

            // pointType always has a value here, either from the caller or from a switch branch.
            // The coordinates use plain ToString, so their format follows the current culture.
            return ((int)pointType.Value).ToString() + ";" + 
                p.Position.Lat.ToString() + ";" +
                p.Position.Lon.ToString() + ";" +
                headerText + ";" +
                descText + ";" +
                tourname + ";" +
                tourdesc + ";";
        }
    }
}
