/*
 * Adds a VarChar column comment to route_status_entry, placed after longitude, after announcing
 * the step.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    public sealed class DatabaseUpdate311 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate311()
            : base(311)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte route_status_entry.comment hinzufügen");
            // connection.Database is the schema the open connection is using, so the column is
            // added there.
            MySqlSchema.AddColumn(connection, connection.Database, "route_status_entry", "comment", MySqlDbType.VarChar, false, false, false, false, null, "AFTER longitude");
        }
    }
}
