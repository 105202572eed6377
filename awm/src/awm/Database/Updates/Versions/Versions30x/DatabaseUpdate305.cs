/*
 * Adds schema columns in one Execute pass: an integer is_inactive column on bin and a Double
 * altitude column on four further tables, then changes the existing waypoint.altitude column to
 * Double. Each AddColumn call places its column with an AFTER clause, so the named anchor column
 * must already exist in that table.
 */
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions30x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.0.5 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate305 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate305() : base(305)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            // #37691 bin.is_inactive hinzufügen
            OnMessageAnnounced("Neue Spalte bin.is_inactive");
            // The literal "0" is passed as the default value, so rows already in bin start out
            // with is_inactive set to zero.
            MySqlSchema.AddColumn(connection, connection.Database, "bin", "is_inactive", MySqlDbType.Int32, false, false,
                true, false, "0", "AFTER is_blacklisted");

            // #37372 Höhe bei Netzwerkelementen erfassen
            OnMessageAnnounced("Neue Spalte intersection.altitude");
            // The same Double column, with no default value passed, is added to intersection,
            // node, pointroutepoint and vehicle_history, each placed right after its longitude
            // column.
            MySqlSchema.AddColumn(connection, connection.Database, "intersection", "altitude", MySqlDbType.Double, false, false,
                false, false, null, "AFTER longitude");

            OnMessageAnnounced("Neue Spalte node.altitude");
            MySqlSchema.AddColumn(connection, connection.Database, "node", "altitude", MySqlDbType.Double, false, false,
                false, false, null, "AFTER longitude");

            OnMessageAnnounced("Neue Spalte pointroutepoint.altitude");
            MySqlSchema.AddColumn(connection, connection.Database, "pointroutepoint", "altitude", MySqlDbType.Double, false,
                false,
                false, false, null, "AFTER longitude");

            OnMessageAnnounced("Neue Spalte vehicle_history.altitude");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "altitude", MySqlDbType.Double, false,
                false,
                false, false, null, "AFTER longitude");

            OnMessageAnnounced("Ändere die Spalte waypoint.altitude");
            // waypoint already has an altitude column, so it is modified in place rather than
            // added.
            MySqlSchema.Modify(connection, "waypoint", "altitude", MySqlDbType.Double, false, null);
        }

        // #37372 Höhe bei Netzwerkelementen erfassen
        private void UpdateWaypointAltitude(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE waypoint SET altitude = null WHERE altitude = 0";
                command.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
