/*
 * Schema update 289 adds two integer columns to dump_location, whose names come from
 * PrisatraColumn.MIN_TOURS and PrisatraColumn.MAX_TOURS in zalnetec.awm.Database.Management.
 */
using System.Data;
using zalnetec.awm.Database.Management;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x
{
    public class DatabaseUpdate289 : DatabaseUpdate
    {
        public DatabaseUpdate289() : base(289)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // The column names come from PrisatraColumn constants, so the announced text and the
            // created column always match.
            this.OnMessageAnnounced("Füge Spalte „" + PrisatraColumn.MIN_TOURS + "“ zur Tabelle „dump_location“ hinzu.");
            // Both columns get no default and no position, with the first flag set to true as for
            // collection_event.contamination_score in update 286. The MAX_TOURS column is only
            // added once this call has succeeded.
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", PrisatraColumn.MIN_TOURS, MySqlDbType.Int32, true, false, false, false, null, null);

            this.OnMessageAnnounced("Füge Spalte „" + PrisatraColumn.MAX_TOURS + "“ zur Tabelle „dump_location“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", PrisatraColumn.MAX_TOURS, MySqlDbType.Int32, true, false, false, false, null, null);
        }
    }
}
