/*
 * Reads TrafficML XML from a reader shared with the caller. ReadHeader scans forward to the root
 * element and returns its version, creation time and speed units, leaving the reader on that
 * element, so it has to run before any body parsing. ReadLocation expects the reader on a location
 * element and reads the TMC fields from its attributes or its child elements. CreateLocationPair
 * instead reads them from a fixed-layout id string. Both build a pair of TmcLocation values for
 * the same place, the second with its direction converted by GetPairedDirection between sign
 * notation and letter notation.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Globalization;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    internal class TrafficMlParser
    {
        internal static readonly Version LegacyVersion = new Version(2, 0);
        /// <summary>
        /// Headers with a major version at or above this one take their time from
        /// CREATED_TIMESTAMP, and callers compare against it to choose the parsing path.
        /// </summary>
        internal static readonly Version CurrentVersion = new Version(3, 0);

        internal static TrafficHeader ReadHeader(XmlReader reader)
        {
            // Other nodes are passed over, and so is a root element without a VERSION attribute,
            // in which case the scan continues.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element
                    && (reader.Name.Equals("TRAFFICML_PREDICTIVE") ||
                        reader.Name.Equals("TRAFFICML_REALTIME")))
                {
                    var versionText = reader.GetAttribute("VERSION");
                    SpeedUnit units = SpeedUnit.Unknown;

                    if (versionText != null)
                    {
                        var version = new Version(versionText);

                        string createTime;
                        if (version.Major >= CurrentVersion.Major)
                        {
                            createTime =  reader.GetAttribute("CREATED_TIMESTAMP");
                        }
                        else
                        {
                            createTime = reader.GetAttribute("TIMESTAMP");
                        }

                        // A timestamp with no "GMT" or "Z" marker gets "Z" appended, so
                        // DateTime.Parse reads it as UTC rather than local time.
                        if (!createTime.ToUpper().Contains("GMT") && !createTime.ToUpper().Contains("Z"))
                            createTime += "Z";

                        string speedUnits = reader.GetAttribute("UNITS");
                        // An absent UNITS attribute, or any value other than "imperial" or
                        // "metric", leaves the units at SpeedUnit.Unknown.
                        if (speedUnits != null)
                        {
                            if (speedUnits == "imperial")
                            {
                                units = SpeedUnit.MilesPerHour;
                            }
                            else if (speedUnits == "metric")
                            {
                                units = SpeedUnit.KilometersPerHour;
                            }
                        }

                        var apiParsed = DateTime.Parse(createTime, CultureInfo.InvariantCulture);
                        // The parsed time is brought to UTC before
                        // NativeRouting.ConvertRoutingTime turns it into the header timestamp.
                        var apiUpdateTime = (UInt64)NativeRouting.ConvertRoutingTime(apiParsed.ToUniversalTime());
                        return new TrafficHeader(apiUpdateTime, version, units);
                    }
                }
            }
            // Reached when the stream ends without a root element that carries VERSION.
            throw new System.IO.InvalidDataException("HERE traffic data must contain a valid header.");
        }

        public static TmcLocation[] ReadLocation(XmlReader reader)
        {
            return ReadLocation(null, reader);
        }

        public static TmcLocation[] ReadLocation(string id, XmlReader reader)
        {
            string country = string.Empty;
            string table = string.Empty;
            string locId = string.Empty;
            string direction = string.Empty;

            // The element name is kept so that the child loop stops at this element's own end tag.
            string endLocationElement = reader.Name;
            if (reader.GetAttribute("EBU_COUNTRY_CODE") != null)
            {
                // If the information is contained as attributes
                country = reader.GetAttribute("EBU_COUNTRY_CODE");
                table = reader.GetAttribute("TABLE_ID");
                locId = reader.GetAttribute("LOCATION_ID");
                direction = reader.GetAttribute("RDS_DIRECTION");
                // Skip moves past the whole element, leaving the reader on the following node.
                reader.Skip();
            }
            // An empty element has no end tag, so the reader is left on it.
            else if (!reader.IsEmptyElement)
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == endLocationElement))
                {
                    // ReadElementContentAsString already advances the reader past a recognized
                    // child, while any other node is stepped over with Read. The loop ends with
                    // the reader on the location's end tag.
                    if (reader.Name == "EBU_COUNTRY_CODE")
                        country = reader.ReadElementContentAsString();
                    else if (reader.Name == "TABLE_ID")
                        table = reader.ReadElementContentAsString();
                    else if (reader.Name == "RDS_DIRECTION")
                        direction = reader.ReadElementContentAsString();
                    else if (reader.Name == "LOCATION_ID")
                        locId = reader.ReadElementContentAsString();
                    else
                        reader.Read();
                }

            // Without a location id no pair is built, whatever the other fields hold.
            if (locId == string.Empty)
            {
                return new TmcLocation[0];
            }

            // Both entries share country, table and location id; only the direction differs, for
            // example "+" and "P".
            return new[]{
				new TmcLocation(
					string.Empty,
					country,
					table,
					direction,
					locId),
				new TmcLocation(
					string.Empty,
					country,
					table,
					GetPairedDirection(direction),
					locId)};
        }

        public static TmcLocation[] CreateLocationPair(
            string id, string rdsTmc, string queueDirection)
        {
            // The id is read at fixed positions, so "D01+" gives country "D", table "01" and
            // direction "+". An id shorter than four characters throws. rdsTmc is padded to five
            // digits.
            string country = id.Substring(0, 1);
            string table = id.Substring(1, 2);
            string direction = id.Substring(3, 1);
            string locId = rdsTmc.PadLeft(5, '0');

            // A queue direction that is not opposite to the TMC direction is only logged, and the
            // pair is still returned.
            if (DirectionToOppositeDirection(queueDirection) != direction)
                Zennetia.SyraLor.Diagnostics.Log.Error("Queue direction is not opposite to TMC direction for RS with id {}", id);

            return new[]{
				new TmcLocation(
					string.Empty,
					country,
					table,
					direction,
					locId),
                new TmcLocation(
					string.Empty,
					country,
					table,
					GetPairedDirection(direction),
					locId)};
        }

        static string DirectionToOppositeDirection(string direction)
        {
            // Only the first character is examined, and an empty string throws
            // IndexOutOfRangeException. Any other first character returns the input unchanged.
            switch (direction[0])
            {
                case '+': return "-";
                case '-': return "+";
                case 'P': return "N";
                case 'N': return "P";
            }
            return direction;
        }

        public static string GetPairedDirection(string direction)
        {
            // "+" maps to "P" and "-" maps to "N", and each maps back, so applying this twice
            // restores any of these four values. Other first characters return the input as it is.
            switch (direction[0])
            {
                case '+': return "P";
                case '-': return "N";
                case 'P': return "+";
                case 'N': return "-";
            }
            return direction;
        }

        /// <summary>
        /// Holds what ReadHeader takes from the root element. Timestamp is the creation time in
        /// routing-time units from NativeRouting.ConvertRoutingTime.
        /// </summary>
        internal struct TrafficHeader
        {
            internal UInt64 Timestamp;
            internal Version Version;
            internal SpeedUnit Units;

            internal TrafficHeader(UInt64 updateTime, Version version, SpeedUnit units)
            {
                Timestamp = updateTime;
                Version = version;
                Units = units;
            }
        }
    }
}
