/*
 * Adds a last_change Timestamp column to collection_event, the table built by update 80, with a
 * default clause that stamps the current time on insert and refreshes it on every row update.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate81 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate81() : base(81)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //Spalte hinzufügen
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "last_change", MySqlDbType.Timestamp, false, false, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP");
        }
    }
}
