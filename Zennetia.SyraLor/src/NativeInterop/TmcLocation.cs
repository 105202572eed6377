/*
 * Holds one TMC location as five text fields and renders them as a single code. The fields are an
 * optional sign used as message type, a one-character country code, a two-digit table id, a
 * one-character direction and a five-digit location id. Parse strips a leading sign with SplitSign
 * and cuts the other fields from the right end of the code. ToString joins them back in the same
 * order. Equals and GetHashCode work on the four location fields; the hash is built by packing
 * their concatenation with LinkIdToTMC.PackTMC.
 */
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
    internal struct TmcLocation
    {
        private string m_direction;
        private string m_countryCode;
        private string m_locationId;
        private string m_messageType;
        private string m_tableId;

        public TmcLocation(string rdsMessageType, string ebuCountryCode, string tableId, string rdsDirection, string locationId)
        {
            m_messageType = rdsMessageType;
            m_countryCode = ebuCountryCode;
            // A one-digit table id such as "5" becomes "05". A longer id is kept as it is.
            m_tableId = tableId.PadLeft(2, '0');
            m_direction = rdsDirection;
            // Location ids are padded to five digits, so "123" becomes "00123".
            m_locationId = locationId.PadLeft(5, '0');
        }

        public override string ToString()
        {
            // For message "+", country "D", table "01", direction "+" and location "12345", the
            // result is "+D01+12345". The padding here also covers values set by Parse, which
            // bypasses the constructor.
            return string.Format("{0}{1}{2}{3}{4}", m_messageType, m_countryCode, m_tableId.PadLeft(2, '0'), m_direction, m_locationId.PadLeft(5, '0'));
        }

        public override bool Equals(object obj)
        {
            bool retVal = false;
            if (!(obj is TmcLocation))
            {
                return false;
            }
            TmcLocation other = (TmcLocation)obj;

            // A message type only tells two locations apart when both carry one. If either is
            // empty, only the four location fields decide, so "+D01+12345" equals "D01+12345".
            if (!string.IsNullOrEmpty(m_messageType) && !string.IsNullOrEmpty(other.m_messageType) && m_messageType != other.m_messageType)
            {
                retVal = false;
            }
            else if (m_countryCode == other.m_countryCode && m_tableId == other.m_tableId && m_locationId == other.m_locationId && m_direction == other.m_direction)
            {
                retVal = true;
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        public override int GetHashCode()
        {
            // The message type is left out so that locations which Equals treats as equal also
            // hash alike.
            string code = (m_countryCode + m_tableId.PadLeft(2, '0') + m_direction + m_locationId.PadLeft(5, '0'));
            return (int)LinkIdToTMC.PackTMC(code);
        }

        public static TmcLocation Parse(string source)
        {
            TmcLocation rdsMsg;
            // Every field starts empty, so a null or empty source yields a location with all
            // fields empty.
            rdsMsg.m_direction = rdsMsg.m_countryCode = rdsMsg.m_messageType = rdsMsg.m_locationId = rdsMsg.m_tableId = string.Empty;
            if (!string.IsNullOrEmpty(source))
            {
                string rds;
                SplitSign(source, out rdsMsg.m_messageType, out rds);
                // Fields are cut from the right end. For "D01+12345" the last five characters
                // "12345" are the location, "+" is the direction, "01" is the table and "D" is the
                // country. Characters before these nine are ignored, and a shorter remainder
                // throws ArgumentOutOfRangeException.
                rdsMsg.m_locationId = rds.Substring(rds.Length - 5);
                rdsMsg.m_direction = rds.Substring(rds.Length - 6, 1);
                rdsMsg.m_tableId = rds.Substring(rds.Length - 8, 2);
                rdsMsg.m_countryCode = rds.Substring(rds.Length - 9, 1);
            }
            return rdsMsg;
        }

        internal static void SplitSign(string source, out string rdsType, out string val)
        {
            // Only the first character is checked, so "+D01+12345" splits into "+" and
            // "D01+12345". An empty source throws IndexOutOfRangeException, which Parse avoids by
            // checking first.
            if (source[0] == '+' || source[0] == '-')
            {
                rdsType = source.Substring(0, 1);
                val = source.Substring(1);
            }
            else
            {
                rdsType = string.Empty;
                val = source;
            }
        }
    }
}
