using Zalnetec.Library.Extensions;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    /// <summary>
    /// Writes a tracking's waypoints to a semicolon-separated CSV file and reads such files back.
    /// Columns: time;latitude;longitude;altitude;type;comment;meta tag;meta value.
    /// </summary>
    public class TrackingSerializer : ITrackingSerializer
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private const string Header = "Zeit;Breite;Länge;Höhe;Typ;Kommentar;Metatag;Metawert";
        private const string DetailsHeader = ";Geschwindigkeit;Blocktyp;Beladung;Log";

        /// <summary>
        /// When set, each tracking read is added to these resources.
        /// </summary>
        public ResourceManager Resources { get; set; }

        /// <summary>
        /// With writeDetails, each line also gets speed, block type, loaded weight and log (the
        /// values a simulated tracking carries); <see cref="Read"/> skips these columns.
        /// </summary>
        public void Write(Tracking tracking, string filename, bool writeDetails = false)
        {
            using (var writer = new StreamWriter(filename, false, Encoding.UTF8))
            {
                writer.WriteLine(writeDetails ? Header + DetailsHeader : Header);
                foreach (var waypoint in tracking)
                {
                    writer.WriteLine(string.Join(";",
                        waypoint.Time.ToString(TimeFormat, CultureInfo.InvariantCulture),
                        waypoint.Position.Lat.ToString(CultureInfo.InvariantCulture),
                        waypoint.Position.Lon.ToString(CultureInfo.InvariantCulture),
                        waypoint.Altitude.HasValue ? waypoint.Altitude.Value.ToString(CultureInfo.InvariantCulture) : "",
                        ((int)waypoint.Type).ToString(CultureInfo.InvariantCulture),
                        Escape(waypoint.Comment),
                        ((int)waypoint.MetaTag).ToString(CultureInfo.InvariantCulture),
                        Escape(waypoint.MetaValue))
                        + (writeDetails ? ";" + string.Join(";",
                            waypoint.Speed.ToString(CultureInfo.InvariantCulture),
                            waypoint.BlockType,
                            waypoint.LoadedWeight.ToString(CultureInfo.InvariantCulture),
                            Escape(waypoint.Log)) : ""));
                }
            }
        }

        /// <summary>
        /// Reads a file written by <see cref="Write"/>; the tracking is named after the file.
        /// </summary>
        public Tracking Read(string filename)
        {
            var tracking = new Tracking { Name = Path.GetFileNameWithoutExtension(filename) };
            int line = 0;
            foreach (var text in File.ReadLines(filename, Encoding.UTF8))
            {
                line++;
                if (line == 1 || string.IsNullOrWhiteSpace(text)) continue;
                var columns = text.Split(';');
                if (columns.Length < 5)
                    throw new FormatException($"Zeile {line} enthält zu wenige Spalten");

                var waypoint = new TrackingWaypoint(
                    double.Parse(columns[1], CultureInfo.InvariantCulture),
                    double.Parse(columns[2], CultureInfo.InvariantCulture),
                    DateTime.ParseExact(columns[0], TimeFormat, CultureInfo.InvariantCulture));
                if (!string.IsNullOrEmpty(columns[3]))
                    waypoint.Altitude = double.Parse(columns[3], CultureInfo.InvariantCulture);
                waypoint.Type = (PointBaseType)int.Parse(columns[4], CultureInfo.InvariantCulture);
                if (columns.Length > 5) waypoint.Comment = columns[5];
                if (columns.Length > 6 && !string.IsNullOrEmpty(columns[6])) waypoint.MetaTag = (MetaTag)int.Parse(columns[6], CultureInfo.InvariantCulture);
                if (columns.Length > 7) waypoint.MetaValue = columns[7];
                tracking.Add(waypoint);
            }
            if (tracking.Count > 0) tracking.Recorded = tracking[0].Time;

            Resources?.Add(tracking);
            return tracking;
        }

        private static string Escape(string text)
        {
            return (text ?? "").Replace(";", ",").Replace("\r", " ").Replace("\n", " ");
        }
    }
}
