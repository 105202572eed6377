/*
 * Plain-text region format: the first line is the name, the second the colour as an ARGB integer,
 * then one "lat;lon" line per vertex. Write and Read both use Encoding.Default, and Read rebuilds
 * the region by adding each vertex in file order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Zennetia.SyraLor;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Geographic.Regions.Serialization
{
    public class RegionFileSerializer
    {
        public void Write(GeographicRegion region, string filename)
        {
            using (var stream = new StreamWriter(filename, false, Encoding.Default))
            {
                stream.WriteLine(region.Name);
                // Example: Color.FromArgb(125, Color.Red) is written as 2113863680.
                stream.WriteLine(region.Color.ToArgb());

                foreach (var position in region.GetCoordinates())
                {
                    // Latitude comes first, separated from longitude by ';'.
                    stream.WriteLine(String.Format("{0};{1}", position.Lat.ToInvariantString(), position.Lon.ToInvariantString()));
                }

            }
        }

        public GeographicRegion Read(string filename)
        {
            GeographicRegion region = null;
            using (var stream = new StreamReader(filename, Encoding.Default))
            {

                region = new GeographicRegion();
                region.Name = stream.ReadLine();
                // The second line must hold the integer written by ToArgb, since Color.FromArgb
                // turns it back into the same colour.
                region.Color = Color.FromArgb(stream.ReadLine().ToInt());

                String line = null;
                while ((line = stream.ReadLine()) != null)
                {
                    String[] values = line.Split(';');
                    // Every remaining line is treated as a vertex; a line without ';' fails on
                    // values[1].
                    region.Add(new LatLon(values[0].ToDouble(), values[1].ToDouble()));
                }
            }

            return region;
        }
    }
}
