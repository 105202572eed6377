/*
 * Adds an integer external_systems column to vehicle, then sets it to 1 for vehicles whose
 * external_id carries the Geocept marker. Execute adds the column first because
 * UpdateGeoceptInVehicleExternalSystems writes into it. That method collects the matching ids with
 * a SELECT and writes them back in a single UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.1.5 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate315 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate315() : base(315)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte vehicle.external_systems hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "external_systems", MySqlDbType.Int32, false, false,
                true, false, "0", "AFTER external_id");

            UpdateGeoceptInVehicleExternalSystems(connection);
        }

        /// <summary>
        /// Aktualisiert die Spalte <see cref="VehicleExternalSystems.Geocept"/> für
        /// alle Fahrzeuge, die in dem Feld <c>vehicle.external_id</c> den Geocept-Identifier haben.
        /// </summary>
        /// <param name="connection"></param>
        private void UpdateGeoceptInVehicleExternalSystems(IDbConnection connection)
        {
            OnMessageAnnounced("Geocept-Fahrzeuge werden gesucht...");
            var vehicleIds = new List<int>();
            //In den Geocept-Fahrzeugen, wird der String "@geocept;" als Schnittstelle in "external_id" hinterlegt
            using (var command = connection.CreateCommand())
            {
                // LOWER on external_id plus an all-lowercase pattern makes the match ignore case,
                // and the surrounding % signs accept the marker anywhere in the value. Under
                // MySQL's default quoting rules the double-quoted pattern is read as a string
                // literal.
                command.CommandText = @"    SELECT id
    FROM vehicle
    WHERE LOWER(external_id) LIKE ""%@geocept;%"";";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        vehicleIds.Add((int)reader["id"]);
                    }
                }

                // The UPDATE runs only when at least one id was found, since an empty IN () list
                // is not valid SQL; e.g. ids 3 and 8 yield WHERE id IN (3,8).
                if (vehicleIds.Any())
                {
                    OnMessageAnnounced(
                        $"{vehicleIds.Count} Geocept - Fahrzeuge wurden gefunden. Die Spalte {"vehicle"}.{"external_systems"} wird jeweils aktualisiert.");

                    command.CommandText =
                        $"UPDATE `vehicle` SET external_systems = 1 WHERE id IN ({string.Join(",", vehicleIds)});";
                    command.ExecuteNonQuery();
                    // Returning here means the no-vehicles message is announced only in the empty
                    // case.
                    return;
                }

                OnMessageAnnounced("Es wurden keine Geocept-Fahrzeuge gefunden.");
            }
        }
        #endregion
    }
}
