/*
 * Schema update 262 adds the text column external_id to vehicle_history after announcing the step,
 * passing neither a default value nor a column position.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions26x
{
    public class DatabaseUpdate262 : DatabaseUpdate
    {
        public DatabaseUpdate262() : base(262)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge neue Spalte EXTERNAL_ID zur Tabelle VEHICLE_HISTORY hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "external_id", MySqlDbType.Text, false, false, false, false, null, null);
        }
    }
}
