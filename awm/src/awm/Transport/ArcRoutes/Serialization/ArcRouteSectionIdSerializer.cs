using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Transport.ArcRoutes.Serialization
{
    /// <summary>
    /// Writes an arc route as one line per section ("arc id;collect;backwards", 1 or 0) and reads
    /// such a file back against a road network.
    /// </summary>
    public class ArcRouteSectionIdSerializer
    {
        private const string Header = "Streckenabschnitt;Sammeln;Rückwärts";

        public void Write(ArcRoute route, string filename)
        {
            using (var writer = new StreamWriter(filename, false, Encoding.UTF8))
            {
                writer.WriteLine(Header);
                foreach (var section in route.Sections)
                {
                    writer.WriteLine(string.Join(";", section.Arc.Id.ToString(CultureInfo.InvariantCulture), section.Demand ? "1" : "0", section.IsBackwards ? "1" : "0"));
                }
            }
        }

        /// <summary>
        /// Throws when a line names an arc that the network does not contain.
        /// </summary>
        public ArcRoute Read(RoadNetwork network, string filename)
        {
            var arcs = network.ToDictionary(a => a.Id);
            var route = new ArcRoute { Name = Path.GetFileNameWithoutExtension(filename) };
            int line = 0;
            foreach (var text in File.ReadLines(filename, Encoding.UTF8))
            {
                line++;
                if (string.IsNullOrWhiteSpace(text) || text.StartsWith(Header)) continue;
                var columns = text.Split(';');
                if (!int.TryParse(columns[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) || !arcs.TryGetValue(id, out Arc arc))
                    throw new UserErrorException($"Der Streckenabschnitt in Zeile {line} ist im Streckennetz '{network.Name}' nicht vorhanden.");
                var section = new ArcRouteSection(arc, columns.Length < 2 || columns[1].Trim() == "1");
                if (columns.Length > 2) section.IsBackwards = columns[2].Trim() == "1";
                route.Sections.Add(section);
            }
            return route;
        }
    }
}
