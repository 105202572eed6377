/*
 * Schema update 224 adds an external_id text column to two existing tables, dump_location and
 * tracking, and announces a progress message before each step.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
    public class DatabaseUpdate224 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate224() : base(224)
        { }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte EXTERNAL_ID zur Tabelle DUMP_LOCATION hinzu ");
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "external_id", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, false, null, null);

            OnMessageAnnounced("Füge Spalte EXTERNAL_ID zur Tabelle TRACKING hinzu ");
            // The two additions are independent of each other, so their order does not matter.
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "external_id", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, false, null, null);
        }
    }
}
