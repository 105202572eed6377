/*
 * Schema step 251 extends the cluster table with a bin_groups column and two integer switches, and
 * it indexes driver_notification by its time column. Each change is announced through
 * OnMessageAnnounced before it runs.
 */
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using System.Data;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    public class DatabaseUpdate251 : DatabaseUpdate
    {
        public DatabaseUpdate251() : base(251) { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte BIN_GROUPS zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "bin_groups", MySqlDbType.VarChar);

            OnMessageAnnounced("Füge Spalte USE_BIN_TYPE_KIND zur Tabelle CLUSTER hinzu");
            // The default "1" gives every existing cluster row the value 1 for use_bin_type_kind.
            // The same default is used for use_bag_type_kind below.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "use_bin_type_kind", MySqlDbType.Int32, false, false, false, false, "1");

            OnMessageAnnounced("Füge Spalte USE_BAG_TYPE_KIND zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "use_bag_type_kind", MySqlDbType.Int32, false, false, false, false, "1");

            OnMessageAnnounced("Füge neuen Index INDEX_driver_notification_time hinzu");
            // The cast to MySqlConnection throws InvalidCastException if the update is given any
            // other kind of IDbConnection.
            MySqlSchema.AddIndex((MySqlConnection)connection, "driver_notification", "time", "INDEX_driver_notification_time");
        }
    }
}
