using System;
using System.Globalization;
using System.Xml;
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
    /// <summary>
    /// Reads the flow blocks of a current-format TrafficML feed, one reader node at a time: a
    /// road (RW, its location id LI) holds flow items whose TMC element (point code PC, queue
    /// direction QD) is followed by the current flow CF (speed SP). Each speed is stored for both
    /// directions of the TMC location, valid around the feed time.
    /// </summary>
    internal static class TrafficSourceBlocks
    {
        [ThreadStatic] private static string roadLocationId;
        [ThreadStatic] private static TmcLocation[] locations;

        internal static void ParseElement(XmlReader reader, ulong stationRefTime, ulong validDuration, IntPtr native, TrafficMlParser.TrafficHeader header)
        {
            if (reader.NodeType != XmlNodeType.Element)
                return;

            switch (reader.Name)
            {
                case "RW":
                    roadLocationId = reader.GetAttribute("LI");
                    locations = null;
                    break;

                case "TMC":
                    {
                        string pointCode = reader.GetAttribute("PC");
                        string queueDirection = reader.GetAttribute("QD");
                        locations = string.IsNullOrEmpty(roadLocationId) || roadLocationId.Length < 4 || string.IsNullOrEmpty(pointCode) || string.IsNullOrEmpty(queueDirection)
                            ? null
                            : TrafficMlParser.CreateLocationPair(roadLocationId, pointCode, queueDirection);
                    }
                    break;

                case "CF":
                    {
                        if (locations == null)
                            break;
                        string speedText = reader.GetAttribute("SP") ?? reader.GetAttribute("SU");
                        double speed;
                        if (speedText == null || !double.TryParse(speedText, NumberStyles.Float, CultureInfo.InvariantCulture, out speed))
                            break;
                        foreach (TmcLocation tmc in locations)
                            NativeTrafficMethods.AddRealTimeEntry(native, stationRefTime - validDuration, stationRefTime + validDuration,
                                                                  LinkIdToTMC.PackTMC(tmc.ToString()), (int)speed);
                        // one speed per flow item
                        locations = null;
                    }
                    break;
            }
        }
    }
}
