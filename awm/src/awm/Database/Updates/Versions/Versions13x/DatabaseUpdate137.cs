/*
 * Schema update 137 replaces the position column of vehicle_history with separate latitude and
 * longitude columns. It adds the two Double columns and reads every row's id and position into
 * memory, decoding each position through LatLon. It then writes the values back row by row with
 * one parameterized UPDATE, and only after that drops position.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
    /// <summary>
    /// Ersetzt die POSITION-Spalte in der Tabelle VEHICLE_HISTORY.
    /// </summary>
    public class DatabaseUpdate137 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="DatabaseUpdate137"/>-Klasse.
        /// </summary>
        public DatabaseUpdate137() : base(137) { }

        /// <summary>
        /// Führt die eigentlichen Datenbankänderungen aus.
        /// </summary>
        /// <param name="connection">MySQL-Datenbankverbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue Spalten LATITUDE und LONGITUDE für VEHICLE_HISTORY");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "latitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "longitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Konvertiere Spalte POSITION in LATITUDE und LONGITUDE");
            using (IDbCommand command = connection.CreateCommand())
            {
                // All rows are buffered before any update, because MySQL Connector/NET refuses to
                // run another command on a connection while a data reader on it is still open.
                Dictionary<int, Zennetia.SyraLor.LatLon> positions = new Dictionary<int, Zennetia.SyraLor.LatLon>();
                command.CommandText = "SELECT id, position FROM vehicle_history";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt("id");
                        ulong position = reader.GetULong("position");
                        positions.Add(id, new Zennetia.SyraLor.LatLon(position));
                    }
                }
                // The same command object is reused: its parameters are added after the reader is
                // disposed and its text is then switched to the UPDATE, so each ExecuteNonQuery
                // only changes the three parameter values.
                IDbDataParameter idIDbDataParameter = command.CreateParameter("id", DbType.Int32, 0);
                IDbDataParameter longitude = command.CreateParameter("longitude", DbType.Double, 0);
                IDbDataParameter latitude = command.CreateParameter("latitude", DbType.Double, 0);
                command.Parameters.Add(idIDbDataParameter);
                command.Parameters.Add(longitude);
                command.Parameters.Add(latitude);

                command.CommandText = "UPDATE vehicle_history SET latitude = ?latitude, longitude = ?longitude WHERE id = ?id";
                int i = 0;
                foreach (int key in positions.Keys)
                {
                    idIDbDataParameter.Value = key;
                    latitude.Value = positions[key].Lat;
                    longitude.Value = positions[key].Lon;
                    command.ExecuteNonQuery();
                    // Progress is computed before i is incremented, so with 4 rows the reported
                    // values are 0, 25, 50 and 75; an empty table skips the loop, and with it the
                    // division.
                    double percent = ((double)i / positions.Count) * 100;
                    OnProgressChanged((int)percent);
                    OnMessageAnnounced("Konvertiere Positionsdaten {0} %", Math.Round(percent, 1));
                    i++;
                }

                OnMessageAnnounced("Lösche Spalte POSITION aus der Tabelle VEHICLE_HISTORY");
                // The column is dropped only after every row has been rewritten; dropping it
                // earlier would lose the data the new columns are filled from.
                MySqlSchema.DropColumn(connection, "vehicle_history", "position");
            }
        }
    }
}
