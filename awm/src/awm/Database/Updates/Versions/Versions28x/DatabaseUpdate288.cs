/*
 * Schema update 288 adds the text column owner_number to bin_change_management directly after
 * owner_name, which must already exist in that table; no default value is passed.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x
{
    public class DatabaseUpdate288 : DatabaseUpdate
    {
        public DatabaseUpdate288() : base(288)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge Spalte „owner_number“ zur Tabelle „bin_change_management“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "owner_number", MySqlDbType.Text, false, false, false, false, null, "AFTER owner_name");
        }
    }
}
