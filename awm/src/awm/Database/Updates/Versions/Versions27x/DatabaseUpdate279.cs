/*
 * Schema update 279 adds the integer column is_flash_lightning_speed_mode_on to cluster with
 * default 0, so existing cluster rows get 0 when the column is added.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public sealed class DatabaseUpdate279 : DatabaseUpdate
    {
        public DatabaseUpdate279() : base(279)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge Spalte is_flash_lightning_speed_mode_on zur Tabelle „cluster“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "is_flash_lightning_speed_mode_on", MySqlDbType.Int32, false, false, false, false, "0", null);
        }
    }
}
