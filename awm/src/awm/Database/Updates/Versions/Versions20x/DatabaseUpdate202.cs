/*
 * Adds a last_change DateTime column to bin_fill_level_history and a unique key over time and
 * bin_id together, under one progress message.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate202 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate202() : base(202)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //Spalte LastChange bei Tabelle BIN_FILL_LEVEL_HISTORY hinzufügen
            //Unique auf Spalten time und bin_id hinzufügen
            OnMessageAnnounced("BIN_FILL_LEVEL_HISTORY anpassen");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_fill_level_history", "last_change", MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP");
            // The key is composite: a bin may have many entries, but only one per time; adding it
            // fails if existing rows already repeat a time and bin_id pair.
            MySqlSchema.AddUnique((MySqlConnection)connection, "bin_fill_level_history", new List<string> { "time", "bin_id" }, "UNIQUE_bin_time");
        }
    }
}
