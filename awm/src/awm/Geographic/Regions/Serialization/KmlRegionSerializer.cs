/*
 * Reads regions from a KML file and writes one region as a KML LineString. Read gathers the "name"
 * elements whose parent is a Placemark and all "coordinates" elements, trying lowercase tag names
 * first and capitalised ones second. It pairs names with coordinate blocks by position only when
 * their counts match, and otherwise falls back to tick-based names. Each coordinates text becomes
 * a list of LatLon vertices via GetCoordinatesFromString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;
using System.Xml;

namespace zalnetec.awm.Geographic.Regions.Serialization
{
    public class KmlRegionSerializer
    {
        private char[] splitChars = new Char[] { ' ', '\t', '\r', '\n' };

        public List<GeographicRegion> Read(String fileName)
        {
            var regions = new List<GeographicRegion>();

            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);

            var names = doc.GetElementsByTagName("name");
            // The capitalised tag is only tried when the lowercase one yields nothing at all.
            if (names == null || names.Count == 0)
            {
                names = doc.GetElementsByTagName("Name");
            }
            var coordinates = doc.GetElementsByTagName("coordinates");
            if (coordinates == null || coordinates.Count == 0)
            {
                coordinates = doc.GetElementsByTagName("Coordinates");
            }

            // Without any coordinates element the result is an empty list, even if names were
            // found.
            if (coordinates == null || coordinates.Count == 0)
            {
                return regions;
            }

            List<string> regionNames = new List<string>();
            foreach (XmlNode name in names)
            {
                //Übrige Namen z.B. Document-Name ignorieren, nur Namen des Placemarks nehmen
                if (!name.ParentNode.LocalName.ToLower().Equals("placemark")) continue;

                // ParentNode["id"] looks up a child element named "id" of the placemark, not an
                // XML attribute.
                if (name.ParentNode["id"] != null)
                {
                    regionNames.Add(name.ParentNode["id"].InnerText);  //die Id des Placemarks nehmen
                }
                else
                {
                    regionNames.Add(name.InnerText);    //für GIP das Namens-Element
                }
            }

            // Pairing is purely positional, so any count mismatch drops all names. Example: three
            // placemark names and two coordinate blocks give both regions tick-based names.
            if (regionNames.Count != coordinates.Count)
            {
                regionNames = null;
            }

            foreach (XmlNode coord in coordinates)
            {
                var region = new GeographicRegion();
                if (regionNames != null)
                {
                    region.Name = regionNames[regions.Count];
                }
                else
                {
                    // Fallback name is the current time in ticks, as a decimal string.
                    region.Name = DateTime.Now.Ticks.ToString();
                }
                var positions = GetCoordinatesFromString(coord.InnerText);

                region.AddRange(positions);
                regions.Add(region);
            }

            return regions;
        }

        private List<LatLon> GetCoordinatesFromString(String coordinates)
        {
            var positions = new List<LatLon>();

            // KML tuples are separated by spaces and written as "lon,lat[,alt]". Any altitude is
            // ignored. Tuples may also be separated by tabs or line breaks.
            var vals = coordinates.Split(splitChars);

            // Consecutive separators produce empty pieces, which are skipped here.
            for (var i = 0; i < vals.Length; ++i)
            {
                if (vals[i].Trim().Length == 0)
                {
                    continue;
                }

                // A piece such as "13.4,52.5,0" gives lon 13.4 and lat 52.5. A piece without a
                // comma fails on coord[1], and the exception propagates out of Read uncaught.
                var coord = vals[i].Split(',');

                var lon = double.Parse(coord[0].Trim(), CultureInfo.InvariantCulture);
                var lat = double.Parse(coord[1].Trim(), CultureInfo.InvariantCulture);

                positions.Add(new LatLon(lat, lon));
            }

            return positions;

        }

        public void Write(String filename, GeographicRegion region)
        {
            // Overwrites any existing file and writes UTF-8.
            using (var stream = new StreamWriter(filename, false, System.Text.Encoding.UTF8))
            {
                // The document name comes from the file name, not the region's Name. For example
                // "north.kml" writes "<name>north</name>".
                string name = String.Format("<name>{0}</name>\r\n", Path.GetFileNameWithoutExtension(filename));
                stream.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                stream.WriteLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
                stream.WriteLine("<Document>");
                stream.WriteLine(name);
                stream.WriteLine("<Placemark>");
                // When this file is read back, its only name element sits under Document rather
                // than Placemark, so no name is paired and the region gets a tick-based name.
                stream.WriteLine("<LineString>");
                stream.WriteLine("<altitudeMode>relativeToGround</altitudeMode>");
                stream.WriteLine("<coordinates>");

                foreach (var position in region.GetCoordinates())
                {
                    // Altitude is always written as 2. The embedded "\n" plus WriteLine's own line
                    // break leave blank lines between tuples, which the reader's split characters
                    // absorb.
                    stream.WriteLine("{0},{1},2\n", position.Lon.ToInvariantString(), position.Lat.ToInvariantString());
                }

                stream.WriteLine("</coordinates>");
                stream.WriteLine("</LineString>");
                stream.WriteLine("</Placemark>");
                stream.WriteLine("</Document>");
                stream.WriteLine("</kml>");
            }
        }
    }
}
