/*
 * Adds latitude and longitude as Double columns to driver_notification, both announced by a single
 * progress message.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate200 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate200() : base(200)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //Schritt 1: Neue Spalten zur Tabelle DRIVER_NOTIFICATION hinzufügen
            OnMessageAnnounced("Füge Spalten LATITUDE und LONGITUDE zur Tabelle DRIVER_NOTIFICATION hinzu");
            // Both default to 0, so notifications already stored read as 0, 0 rather than NULL
            // until coordinates are written.
            MySqlSchema.AddColumn(connection, connection.Database, "driver_notification", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "driver_notification", "longitude", MySqlDbType.Double, false, false, false, false, "0");
        }
    }
}
