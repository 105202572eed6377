/*
 * Schema step 185 renames the table bin_filllevel to bin_fill_level_history, then adds
 * pickup_point_external_id to collectionpoint and created to bulky_waste_order.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate185 : DatabaseUpdate
    {
        public DatabaseUpdate185()
            : base(185)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Benenne Tabelle BIN_FILLLEVEL um");
            // Any query that uses the old name bin_filllevel fails once this step has run.
            MySqlSchema.Rename(connection, "bin_filllevel", "bin_fill_level_history");

            OnMessageAnnounced("Füge Spalte PICKUP_POINT_EXTERNAL_ID zur Tabelle COLLECTION_POINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_external_id", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, false, "null");

            OnMessageAnnounced("Füge Spalte CREATED zur Tabelle BULKY_WASTE_ORDER hinzu");
            // The default is the SQL expression CURRENT_TIMESTAMP, passed as text rather than as a
            // literal value.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "created", MySql.Data.MySqlClient.MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP");
        }
    }
}
