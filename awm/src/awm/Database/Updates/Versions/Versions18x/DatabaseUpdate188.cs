/*
 * Schema step 188 uses a local helper to add an Int32 meta_tag column and a Text meta_value column
 * to vehicle_history, waypoint and tracking_meta. It then drops nr_of_loaders, setup_duration and
 * tear_down_duration from tracking_meta.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate188 : DatabaseUpdate
    {
        public DatabaseUpdate188()
            : base(188)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            ExecuteAddColumn(connection, "vehicle_history", "meta_tag", MySqlDbType.Int32, "0");
            ExecuteAddColumn(connection, "vehicle_history", "meta_value", MySqlDbType.Text);

            ExecuteAddColumn(connection, "waypoint", "meta_tag", MySqlDbType.Int32, "0");
            ExecuteAddColumn(connection, "waypoint", "meta_value", MySqlDbType.Text);

            // Unlike the two tables above, tracking_meta.meta_tag gets no default, so the helper
            // passes null.
            ExecuteAddColumn(connection, "tracking_meta", "meta_tag", MySqlDbType.Int32);
            ExecuteAddColumn(connection, "tracking_meta", "meta_value", MySqlDbType.Text);

            OnMessageAnnounced("Lösche Spalten aus TRACKING_META Tabelle");
            MySqlSchema.DropColumn(connection, "tracking_meta", "nr_of_loaders");
            MySqlSchema.DropColumn(connection, "tracking_meta", "setup_duration");
            MySqlSchema.DropColumn(connection, "tracking_meta", "tear_down_duration");
        }

        /// <summary>
        /// The helper announces a formatted message naming the column and table, then adds the
        /// column with all four flags false. When defaultValue is left out it is null, and that
        /// null goes to AddColumn.
        /// </summary>
        private void ExecuteAddColumn(IDbConnection connection, string tableName, string columnName, MySqlDbType type, string defaultValue = null)
        {
            OnMessageAnnounced("Füge Spalte {0} zur Tabelle {1} hinzu", columnName, tableName);
            MySqlSchema.AddColumn(connection, connection.Database, tableName, columnName, type, false, false, false, false, defaultValue);
        }
    }
}
