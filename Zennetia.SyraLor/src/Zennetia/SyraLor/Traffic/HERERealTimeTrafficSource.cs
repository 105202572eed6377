/*
 * Loads real-time speeds from a TrafficML XML stream into the native traffic source that
 * TMCTrafficBase creates. The constructor reads the header, sets the native speed units from it,
 * parses the rest of the stream and closes the reader. Streams at or above
 * TrafficMlParser.CurrentVersion are handed node by node to TrafficSourceBlocks.ParseElement.
 * Older streams are parsed here by tracking the last ID, LOCATION and "current" TRAVEL_TIME seen.
 * Each AVERAGE_SPEED that follows adds an entry for both directions of the current location.
 */
using System;
using System.Xml;
using System.Globalization;

using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Traffic;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.Traffic
{
    public class HERERealTimeTrafficSource : TMCTrafficBase
    {
        /// <summary>
        /// Each entry is valid from this amount before the header timestamp to this amount after
        /// it. A timestamp T gives the window T-900 to T+900.
        /// </summary>
        const ulong Valid_Until_Duration = 900;

        private readonly TrafficMlParser.TrafficHeader m_header;

        // Implement this source with an XmlReader
        public HERERealTimeTrafficSource(XmlReader reader)
        {
            // The header has to be read first, because ReadHeader advances the shared reader to
            // the root element.
            m_header = TrafficMlParser.ReadHeader(reader);

            NativeTrafficMethods.SetRealTimeTrafficUnits(native, m_header.Units);

            ParseXmlReader(reader);
            
            reader.Close();
        }


        void ParseXmlReader(XmlReader reader)
        {
            String id = null;
            // Every entry uses the header timestamp; nothing in the loop changes it.
            UInt64 stationRefTime = m_header.Timestamp;
            TmcLocation[] tmcLocatons = null;
            bool readingTravelTime = false;
            // Set after calls that have already moved the reader to the next node, so that the
            // loop does not call Read again and skip that node.
            bool skipRead = false;

            while (skipRead || reader.Read())
            {
                skipRead = false;
                // Once the version qualifies, every node, including non-elements, goes to
                // ParseElement.
                if (m_header.Version >= TrafficMlParser.CurrentVersion)
                {
                    TrafficSourceBlocks.ParseElement(reader, stationRefTime, Valid_Until_Duration, native, m_header);
                    continue;
                }

                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                switch (reader.Name)
                {
                    case "ID":
                        {
                            id = reader.ReadElementContentAsString();
                            skipRead = true;
                        } break;

                    case "LOCATION":
                        {
                            // Yields both directions for the location, or an empty array when no
                            // location id is present, in which case later speeds add nothing.
                            // A location given as attributes is skipped whole, which leaves the
                            // reader on the next node.
                            skipRead = reader.GetAttribute("EBU_COUNTRY_CODE") != null;
                            tmcLocatons = TrafficMlParser.ReadLocation(id, reader);
                        } break;

                    case "TRAVEL_TIME":
                        {
                            // Only handle "current" traffic lines for now
                            if (!reader.GetAttribute(0).Equals("current"))
                                continue;

                            readingTravelTime = true;
                        } break;

                    case "AVERAGE_SPEED":
                        {
                            // Speeds outside a current travel-time block are ignored. The flag is
                            // cleared after one speed, so each block contributes at most one
                            // speed.
                            if (readingTravelTime)
                            {
                                // The speed is parsed with invariant culture, so "45.5" reads the
                                // same in any locale. It is then truncated when stored, so 45.9
                                // becomes 45.
                                double speedKmh = double.Parse(reader.ReadElementContentAsString(), NumberFormatInfo.InvariantInfo);
                                skipRead = true;
                                // Each location is packed from its ToString form, for example
                                // "D01+12345" and "D01P12345".
                                foreach (TmcLocation tmc in tmcLocatons)
                                    NativeTrafficMethods.AddRealTimeEntry(native, stationRefTime - Valid_Until_Duration, stationRefTime + Valid_Until_Duration, LinkIdToTMC.PackTMC(tmc.ToString()), (int)speedKmh);

                                readingTravelTime = false;
                            }
                        } break;
                }
            }
        }
    }
}
