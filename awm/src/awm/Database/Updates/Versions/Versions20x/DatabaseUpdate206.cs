/*
 * Adds a LongBlob column region to vehicle_location, defaulting to NULL, after announcing the
 * step.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate206 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate206() : base(206)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte REGION für Tabelle VEHICLE_LOCATION");
            // LongBlob holds binary data of up to 4 GB per value in MySQL.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_location", "region", MySqlDbType.LongBlob, false, false, false, false, "NULL");
        }
    }
}
