/*
 * Writes points as a simulated GPS log with one NMEA GPRMC sentence per point. The timestamp
 * starts one second after the current UTC time and advances one second per point. Speed and course
 * are zero, and status and mode are A. FormatLatitude and FormatLongitude turn decimal degrees
 * into degrees plus minutes, and CalculateChecksum adds the XOR checksum that closes each
 * sentence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;
using Zalnetec.Library.Extensions;
using System.Globalization;

namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    public class NmeaPointRouteSerializer
    {
        public void Write(string filename, IEnumerable<PointRoutePoint> route)
        {
            StringBuilder sb = new StringBuilder();
            DateTime dt = DateTime.UtcNow;

            foreach (PointRoutePoint p in route)
            {
                // Advanced before use, so n points span n seconds with distinct times.
                dt = dt.AddSeconds(1);

                string latFormatted = FormatLatitude(p.Latitude);
                string lonFormatted = FormatLongitude(p.Longitude);

                string nmeaBody = string.Format(CultureInfo.InvariantCulture, "GPRMC,{0:HHmmss.fff},A,{1},{2},{3:0.0},{4:0.0},{0:ddMMyy},,,A", dt, latFormatted, lonFormatted, 0, 0);
                string nmeaChecksum = CalculateChecksum(nmeaBody);

                // Each sentence ends in CRLF, as NMEA sentences do.
                sb.Append('$').Append(nmeaBody).Append('*').Append(nmeaChecksum).Append("\r\n");
            }

            File.WriteAllText(filename, sb.ToString());
        }

        private static string FormatLatitude(double latitude)
        {
            char hemisphere = latitude >= 0 ? 'N' : 'S';
            double absLat = Math.Abs(latitude);
            int degrees = (int)absLat;
            // e.g. 48.5 gives 48 degrees and 30 minutes, written "4830.0000,N"; negative values
            // use the absolute value with S.
            double minutes = (absLat - degrees) * 60;
            return string.Format(CultureInfo.InvariantCulture, "{0:00}{1:00.0000},{2}", degrees, minutes, hemisphere);
        }

        private static string FormatLongitude(double longitude)
        {
            char hemisphere = longitude >= 0 ? 'E' : 'W';
            double absLon = Math.Abs(longitude);
            int degrees = (int)absLon;
            double minutes = (absLon - degrees) * 60;
            // Degrees take three digits, e.g. 9.25 gives "00915.0000,E".
            return string.Format(CultureInfo.InvariantCulture, "{0:000}{1:00.0000},{2}", degrees, minutes, hemisphere);
        }

        private static string CalculateChecksum(string sentence)
        {
            // XOR over every body character, the text between '$' and '*', which the caller adds
            // only afterwards; the result is written as two uppercase hex digits.
            byte checksum = 0;
            foreach (char c in sentence)
            {
                checksum ^= (byte)c;
            }
            return checksum.ToString("X2");
        }
    }
}
