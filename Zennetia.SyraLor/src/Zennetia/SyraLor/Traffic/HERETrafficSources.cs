using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using NativeInterop;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Traffic
{
    /// <summary>
    /// HERE predictive traffic (TrafficML predictive feed). The feed is read like the real-time
    /// one: each location gets the speed of the feed, valid around the feed time.
    /// </summary>
    public class HEREPredictiveRealTimeTrafficSource : HERERealTimeTrafficSource
    {
        public HEREPredictiveRealTimeTrafficSource(XmlReader reader)
            : base(reader)
        {
        }
    }

    /// <summary>
    /// HERE traffic incidents (TrafficML incidents feed). A road closure blocks its TMC locations
    /// (a speed of 1) from its start to its end time; other incidents are left out.
    /// </summary>
    public class HEREIncidentTrafficSource : TMCTrafficBase
    {
        public HEREIncidentTrafficSource(XmlReader reader)
        {
            ulong startTime = 0, endTime = 0;
            bool closure = false;
            var itemLocations = new List<TmcLocation>();
            // Set when a case has already moved the reader onto the next node.
            bool skipRead = false;

            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "TRAFFIC_ITEM")
                {
                    if (closure && endTime > startTime)
                    {
                        foreach (TmcLocation tmc in itemLocations)
                            NativeTrafficMethods.AddRealTimeEntry(native, startTime, endTime, LinkIdToTMC.PackTMC(tmc.ToString()), 1);
                    }
                    itemLocations.Clear();
                    closure = false;
                    startTime = endTime = 0;
                    continue;
                }

                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case "TRAFFIC_ITEMS":
                    case "TRAFFICML_INCIDENTS":
                        {
                            string created = reader.GetAttribute("TIMESTAMP") ?? reader.GetAttribute("CREATED_TIMESTAMP");
                            DateTime createdTime;
                            if (created != null && DateTime.TryParse(created, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out createdTime))
                                m_CreatedTime = DateTime.SpecifyKind(createdTime, DateTimeKind.Utc);
                        }
                        break;
                    case "START_TIME":
                        startTime = ReadTime(reader);
                        skipRead = true;
                        break;
                    case "END_TIME":
                        endTime = ReadTime(reader);
                        skipRead = true;
                        break;
                    case "TRAFFIC_ITEM_TYPE_DESC":
                        closure |= reader.ReadElementContentAsString().IndexOf("CLOSURE", StringComparison.OrdinalIgnoreCase) >= 0;
                        skipRead = true;
                        break;
                    case "ROAD_CLOSED":
                        closure |= reader.ReadElementContentAsString().Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                        skipRead = true;
                        break;
                    case "TMC":
                    case "LOCATION":
                        // A location given as attributes is skipped whole, which leaves the reader on
                        // the next node.
                        skipRead = reader.GetAttribute("EBU_COUNTRY_CODE") != null;
                        if (skipRead || reader.Name == "TMC")
                            itemLocations.AddRange(TrafficMlParser.ReadLocation(reader));
                        break;
                }
            }

            reader.Close();
        }

        private static ulong ReadTime(XmlReader reader)
        {
            string text = reader.ReadElementContentAsString();
            DateTime time;
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
                return 0;
            return (ulong)NativeRouting.ConvertRoutingTime(time);
        }
    }
}
