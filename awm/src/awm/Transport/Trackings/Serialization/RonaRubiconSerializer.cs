using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Vehicles;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    /// <summary>
    /// Reads comma-separated vehicle records into one tracking tied to the given tour. Each line
    /// becomes one waypoint with a time, a position in degrees, minutes, seconds and tenths of
    /// seconds, and a type. The type comes from the lifter code, and a barcode in the last field
    /// can replace it. Waypoints are sorted by TrackingWaypointSorter after the whole file has been
    /// read.
    /// </summary>
    public class RonaRubiconSerializer : ITrackingSerializer
    {
		static char[] delimiters = new char[] { ',' };

		/// <summary>
		/// Lifter codes as read from field 22 of each line.
		/// </summary>
		public const int WAYPOINT = 105;
		public const int RIGHT_LIFTER = 2;
		public const int LEFT_LIFTER = 4;
		public const int BULK_LIFTER = 32;
		public const int AUFBAU_LIFTER = 8;
		public const int RIGHT_LEFT_LIFTER = 6;

        /// <summary>
        /// Barcode values, taken from characters 9 to 11 of the last field.
        /// </summary>
        const string BARCODE_RIGHTSIDE = "800";
        const string BARCODE_BOTHSIDES = "801";
        const string BARCODE_BACKWARDS = "802";
        const string BARCODE_DANGEROUS = "803";
        const string BARCODE_DUMP = "804";
        

		public RonaRubiconSerializer(ResourceManager resources, Tour tour)
		{
			Resources = resources;
			Tour = tour;
			// Lifter events default to both-sides collection points; callers can change this
			// through the property.
			LifterWaypointType = PointBaseType.BEIDSEITIG;
		}

		public PointBaseType LifterWaypointType { get; set; }

		public Tour Tour { get; private set; }

		public ResourceManager Resources { get; private set; }

		public Tracking Read(string filename)
		{
			Tracking result = null;
			List<TrackingWaypoint> tpList = new List<TrackingWaypoint>();
			string str = null;
			string[] subStrings = null;

			int line = 0;
			int rubicon = 0;
			int abfall = 0;

			try
			{
				// The file is read with the system's default ANSI code page.
				using (StreamReader sr = new StreamReader(filename, Encoding.Default))
				{
					// The file holds no recording date: MinValue lets TrackingImporter take the first waypoint's time.
					result = new Tracking { Recorded = DateTime.MinValue };
					result.Tour = this.Tour;

					while ((str = sr.ReadLine()) != null)
					{
						line++;
						subStrings = str.Split(delimiters);
						var wp = new TrackingWaypoint();

						// Date and time come from fields 1 and 2 with quotes removed. Example:
						// "24.03.21" and "07:15:30" are joined and parsed with "dd.MM.yyHH:mm:ss".
						wp.Time = DateTime.ParseExact(subStrings[1].Replace('"', ' ').Trim() + subStrings[2].Replace('"', ' ').Trim(), "dd.MM.yyHH:mm:ss", CultureInfo.InvariantCulture);

						int degLat = int.Parse(subStrings[4]);
						int minLat = int.Parse(subStrings[5]);
						int secLat = int.Parse(subStrings[6]);
						int tenthSecLat = int.Parse(subStrings[7]);
						// Example: 48, 7, 2, 5 gives 48 + 7/60 + 2/3600 + 5/36000 ≈ 48.11681°. A
						// flag of 1 in field 3 makes the latitude negative.
						double lat = degLat + (double)minLat / 60 + (double)secLat / 3600 + (double)tenthSecLat / 36000;

						if (int.Parse(subStrings[3]) == 1)
							lat *= -1;

						int degLon = int.Parse(subStrings[9]);
						int minLon = int.Parse(subStrings[10]);
						int secLon = int.Parse(subStrings[11]);
						int tenthSecLon = int.Parse(subStrings[12]);
						// Same layout as the latitude, in fields 9 to 12; a flag of 1 in field 8
						// makes the longitude negative.
						double lon = degLon + (double)minLon / 60 + (double)secLon / 3600 + (double)tenthSecLon / 36000;

						if (int.Parse(subStrings[8]) == 1)
							lon *= -1;

						wp.Position = new Zennetia.SyraLor.LatLon(lat, lon);
						wp.Type = PointBaseType.WEGPUNKT;

						// Codes 2, 4, 6 and 32 set LifterWaypointType. Codes 3, 5 and any other
						// value leave the waypoint a plain WEGPUNKT.
						switch (int.Parse(subStrings[22]))
						{
							case LEFT_LIFTER:
								wp.Type = LifterWaypointType;
								break;
							case RIGHT_LIFTER:
								wp.Type = LifterWaypointType;
								break;
							case RIGHT_LEFT_LIFTER:
								wp.Type = LifterWaypointType;
								break;
							case BULK_LIFTER:
								wp.Type = LifterWaypointType;
								break;
							case 3:
								break;
							case 5:
								break;
						}

						// Only a last field that starts with "e" and is at least 12 characters
						// long is checked for a barcode. A known barcode replaces the type from
						// the lifter code; an unknown one leaves it as it is.
						if (subStrings[subStrings.Length - 1].StartsWith("e"))
						{
							if (subStrings[subStrings.Length - 1].Length >= 12)
							{
								string barcode = subStrings[subStrings.Length - 1].Substring(9, 3);

								if (barcode == BARCODE_BOTHSIDES)
                                    wp.Type = PointBaseType.BEIDSEITIG;
                                else if (barcode == BARCODE_RIGHTSIDE)
                                    wp.Type = PointBaseType.RECHTSSEITIG;
								else if (barcode == BARCODE_DANGEROUS)
									wp.Type = PointBaseType.GEFAHRENSTELLE;
								else if (barcode == BARCODE_DUMP)
									wp.Type = PointBaseType.ENTLADESTELLE;
								else if (barcode == BARCODE_BACKWARDS)
									wp.Type = PointBaseType.RÜCKWÄRTS;
							}
							else
							{
								abfall++;
							}
						}
						else // Rubicon
						{
							rubicon++;
						}

						tpList.Add(wp);
					}

					// Sorting happens once after every line has been read, because the file's
					// order is not relied on.
					tpList.Sort(new TrackingWaypointSorter());
				}
			}
			catch (Exception ex)
			{
				// Any parse failure stops the whole import; the message names the line number and
				// the raw line.
				throw new SerializationException("Fehler beim Verarbeiten von Zeile " + line + "\r\n" + str, ex);
			}

			// The result is cleared before the sorted list is added, so it holds exactly the
			// parsed waypoints.
			result.Clear();
			result.Add(tpList);

			return result;
		}
	}
}
