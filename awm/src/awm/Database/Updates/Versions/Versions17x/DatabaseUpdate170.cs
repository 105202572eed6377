/*
 * Schema step 170 announces a progress message and then adds a Text column named log to
 * vehicle_history and to waypoint, each time passing a C# null as the default value.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
    public class DatabaseUpdate170 : DatabaseUpdate
    {
        public DatabaseUpdate170()
            : base(170)
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte LOG zur Tabelle VEHICLE_HISTORY hinzu");
            // Each announcement comes before its AddColumn call, so if a call fails, the last
            // message shown names the column that was being added.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "log", MySqlDbType.Text, false, false, false, false, null);

            OnMessageAnnounced("Füge Spalte LOG zur Tabelle WAYPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "waypoint", "log", MySqlDbType.Text, false, false, false, false, null);
        }
    }
}
