/*
 * Reads rows exported by the C-WARE system from the first worksheet of an Excel file into
 * trackings. Each row carries a GPRMC sentence, which NmeaSerializer.ReadGprmc parses into a
 * waypoint. Waypoints are grouped into one tracking per date and normalized license plate. Each
 * tracking is linked to the first known vehicle whose ExternalId matches that plate via
 * MatchesPlate, and every tracking's waypoints are sorted once all rows have been read.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Syralor;
using zalnetec.awm.Vehicles;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    /// <summary>
    /// verarbeitet Fahrzeug Auswertungs-Daten des Herstellers C-WARE
    /// </summary>
    public class CWareSerializer
    {
        const string CWARE_POSTFIX = "@c-ware;";



        /// <summary>
        /// Source of the known vehicles searched for an ExternalId that contains the C-WARE
        /// postfix.
        /// </summary>
        private readonly ResourceManager resources;



        public CWareSerializer(ResourceManager resources)
        {
            this.resources = resources;
        }

        /// <summary>
        /// eine Excel-Datei mit den C-WARE Aufzeichnungsdaten einlesen
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public IEnumerable<Tracking> Read(string filename)
        {
            const int workSheetNumber = 0;

            var table = new DataTableExcelSerializer().Read(filename, workSheetNumber, false);
            var tracks = new Dictionary<string, Tracking>();

            // bekannte Fahrzeuge mit externer ID: Kennzeichen@...
            var knownVehiclesWithMatchingId = resources.GetAll<Vehicle>().Where(vehicle =>
                vehicle.ExternalId != null && vehicle.ExternalId.Contains(CWARE_POSTFIX)).ToList();

            int rowNumber = 1; // 0 = Überschriftszeile

            try
            {
                foreach (DataRow dataRow in table.Rows)
                {
                    // Invalid GPRMC fixes are not dropped here, because ignoreInvalidPoints is
                    // false; rows whose position fails IsReallyValid are skipped a few lines below
                    // instead.
                    var point = NmeaSerializer.ReadGprmc(dataRow.Field<string>("NMEA-0183 GPRMC"), false);
                    if (point == null)
                        continue;

                    // von GMT in aktuelle Zeitzone verschieben
                    point.Time = point.Time.ToLocalTime();

                    point.Type = PointBaseType.WEGPUNKT;

                    if (!point.Position.IsReallyValid())
                        continue;

                    // Rows of type "Leerung" become both-sides collection points; every other row
                    // type stays a plain waypoint.
                    switch (dataRow.Field<string>("Satztyp"))
                    {
                        case "Leerung":
                            point.Type = PointBaseType.BEIDSEITIG;
                            break;
                    }

                    // feld Kfz-Kennzeichen enthält Zahlen, Buchstaben und '-'
                    string vehiclePlate = dataRow.Field<string>("Kfz-Kennzeichen");
                    // Example: "B-AB 123" becomes "BAB123", so different spellings of the same
                    // plate end up in the same tracking.
                    string normalizedVehiclePlate = vehiclePlate.Replace("-", "").Replace(" ", "");

                    // The key joins the local short date and the normalized plate, so one vehicle
                    // gets a separate tracking for each day.
                    string key = point.Time.ToShortDateString() + "-" + normalizedVehiclePlate;

                    // es gibt noch keinen Track für dieses Fahrzeug (am aktuellen Tag)
                    if (!tracks.ContainsKey(key))
                    {
                        tracks.Add(key, new Tracking()
                        {
                            Name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(filename)) + "-" + key,
                            Vehicle = knownVehiclesWithMatchingId.FirstOrDefault(vehicle =>
                                MatchesPlate(vehicle.ExternalId, normalizedVehiclePlate))
                        });
                    }

                    // Waypoints are added in row order; SortWaypoints after the loop puts them in
                    // order.
                    tracks[key].Add(point);

                    ++rowNumber;
                } // for

                // Wegpunkte in richtiger Reihenfolge
                foreach (var track in tracks.Values)
                    track.SortWaypoints();
            }
            catch (Exception ex)
            {
                // Any failure while reading rows or sorting is wrapped with the current rowNumber
                // and the original exception as inner exception.
                throw new Exception("Fehler beim Verarbeiten der C-Ware Datei in Zeile " + rowNumber, ex);
            }

            return tracks.Values;
        }

        private static bool MatchesPlate(string externalId, string normalizedPlate)
        {
            string id = externalId.Replace("-", "").Replace(" ", "");
            string token = normalizedPlate + CWARE_POSTFIX.Replace("-", "");
            for (int i = id.IndexOf(token, StringComparison.Ordinal); i >= 0; i = id.IndexOf(token, i + 1, StringComparison.Ordinal))
                if (i == 0 || !char.IsLetterOrDigit(id[i - 1]))
                    return true;
            return false;
        }
    }
} // zalnetec.awm.Transport.Trackings.Serialization
