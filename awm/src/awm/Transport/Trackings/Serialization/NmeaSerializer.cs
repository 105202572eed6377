/*
 * Reads NMEA text files into a tracking. Only $GPRMC sentences are used; every other line is
 * ignored. ReadGprmc is public and static, so other readers such as the C-WARE import can parse
 * single sentences with it. ParseLatitude and ParseLongitude convert NMEA degree-minute fields
 * into decimal degrees.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    public class NmeaSerializer : ITrackingSerializer
    {
		static char[] delimiters = new char[] { ';', ',' };

		/// <summary>
		/// When true, GPRMC sentences with status "V" are skipped instead of parsed.
		/// </summary>
		public bool IgnoreInvalidPoints { get; set; } = true;

		public Tracking Read(string filename)
		{
			int line = 0;
			string str = null;
			// NMEA holds no recording date: MinValue lets TrackingImporter take the first waypoint's time.
			var track = new Tracking { Recorded = DateTime.MinValue };

			try
			{
				using (StreamReader sr = new StreamReader(filename))
				{
					while ((str = sr.ReadLine()) != null)
					{
						line++;
						TrackingWaypoint point = null;

						if (str.StartsWith("$GPRMC"))
						{
							// A sentence that fails to parse is logged and skipped, so one bad
							// line does not stop the import.
							try
							{
								point = ReadGprmc(str, IgnoreInvalidPoints);
								if (point != null)
									track.Add(point);
							}
							catch (Exception ex)
							{
								this.GetLogger().Error(ex);
							}
						}
					}

					return track;
				}
			}
			catch (Exception ex)
			{
				// Only failures outside the per-line handling, such as opening or reading the
				// file, end up here, wrapped with the line number and its text.
				throw new SerializationException("Fehler beim Verarbeiten von Zeile " + line + ": " + str, ex);
			}
		}

		public static TrackingWaypoint ReadGprmc(string line, bool ignoreInvalidPoints)
		{
			// Fields by index: 1 time, 2 status, 3 and 4 latitude and hemisphere, 5 and 6
			// longitude and hemisphere, 9 date.
			string[] subStrings = line.Split(delimiters);

			if (subStrings[0] != "$GPRMC")
				return null;

			// wenn Position ungültig und Punkte ignoriert werden sollen, NULL zurückgeben
			if (ignoreInvalidPoints && subStrings[2] == "V")
				return null;

			// Zeit und/oder Datum nicht mehr unterstützt hinter '...' einfachheitshalber
			if (subStrings[1].Contains('.'))
			{
				var sub = subStrings[1].Split('.');
				subStrings[1] = sub[0];
			}

			// Example: "123519.00" has already been cut to "123519" above and parses as 12:35:19.
			DateTime time = DateTime.ParseExact(subStrings[1], "HHmmss", CultureInfo.CurrentUICulture);
			// The hemisphere fields 4 and 6 give the sign: south latitudes and
			// west longitudes are negative.
			double lat = ParseLatitude(subStrings[3]);
			if (subStrings[4] == "S")
				lat = -lat;
			double lon = ParseLongitude(subStrings[5]);
			if (subStrings[6] == "W")
				lon = -lon;
			DateTime date = DateTime.Now;

			// bei falscher Datums-Zeichenfolge aktuelles Datum benutzen
			if (!DateTime.TryParseExact(subStrings[9], "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				date = DateTime.Now;

			var result = new TrackingWaypoint();
			result.Type = PointBaseType.WEGPUNKT;
			result.Time = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
			result.Position = new LatLon(lat, lon);

			// A waypoint whose position fails IsValid returns null, just like a rejected sentence.
			if (result.Position.IsValid)
				return result;

			return null;
		}

		/// <summary>
		/// Expects dddmm.mmm. Example: "01131.000" gives 11 + 31.000 / 60 ≈ 11.5167°. Exactly "000"
		/// gives 0 without parsing.
		/// </summary>
		public static double ParseLongitude(string tag)
		{
			double result = 0;

			if (tag != "000")
				result = int.Parse(tag.Substring(0, 3)) + double.Parse(tag.Substring(3), CultureInfo.InvariantCulture) / 60;

			return result;
		}

		/// <summary>
		/// Expects ddmm.mmm. Example: "4807.038" gives 48 + 7.038 / 60 ≈ 48.1173°. Exactly "00"
		/// gives 0 without parsing.
		/// </summary>
		public static double ParseLatitude(string tag)
		{
			double result = 0;

			if (tag != "00")
				result = int.Parse(tag.Substring(0, 2)) + double.Parse(tag.Substring(2), CultureInfo.InvariantCulture) / 60;

			return result;
		}
	}
}
