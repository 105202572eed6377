/*
 * Schema update 270 adds the double column altitude to waypoint with default 0, placed right after
 * longitude, so longitude must already exist in waypoint for the call to succeed.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public class DatabaseUpdate270 : DatabaseUpdate
    {
        public DatabaseUpdate270() : base(270)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge die Spalte ALTITUDE in der Tabelle WAYPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "waypoint", "altitude", MySqlDbType.Double, false, false, false, false, "0", "AFTER longitude");
        }
    }
}
