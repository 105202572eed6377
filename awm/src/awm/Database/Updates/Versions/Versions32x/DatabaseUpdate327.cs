/*
 * Moves each bin's collection tariff onto its bin service infos with service_type 0, then keeps
 * bin.tariff_id under the name tariff_id_to_delete. It also creates object_marker with a JSON
 * external_id and a multi-valued index on it, adds collectionpoint_tour.object_marker_id with a
 * foreign key to that table, and drops collectionpoint.rhythm. The tariff migration must run
 * before the rename, because its SELECT reads bin.tariff_id by its old name.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate327 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate327()
            : base(327)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Sammeltarif-Zuweisung von Behälter in BSI übernehmen...");
            MigrateCollectionTariffsToBinServiceInfo(connection);

            OnMessageAnnounced("Spalte tariff_id in tariff_id_to_delete umbenennen...");
            MySqlSchema.Rename(connection, "bin", "tariff_id", "tariff_id_to_delete", MySqlDbType.Int32);

            OnMessageAnnounced("Neue Tabelle für Objektmarkierungen erstellen...");
            // external_id is JSON from the start, so the multi-valued index can be added at once,
            // without the text rewrite used in DatabaseUpdate326.
            List<ColumnSchema> columns = new List<ColumnSchema>(7)
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("name", MySqlDbType.VarChar, null),
                new ColumnSchema("created", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("deleted", MySqlDbType.DateTime),
                new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("color_code", MySqlDbType.VarChar, true),
                new ColumnSchema("external_id", MySqlDbType.JSON, null)
            };
            MySqlSchema.CreateTable((MySqlConnection)connection, "object_marker", columns, "id", Zalnetec.Library.Database.MySql.Engine.Default);
            AddMultiValuedIndexOnExternalId(connection, "object_marker");

            // The column must exist before the foreign key below can reference object_marker.id.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "object_marker_id", MySqlDbType.Int32);
            // One of the two actions is SetNull, so that kind of change to a marker leaves tour
            // rows in place with a NULL object_marker_id.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint_tour", "object_marker_id", "object_marker", "id", "FK_collectionpoint_tour_object_marker", Zalnetec.Library.Database.ForeignKeyAction.NoAction, Zalnetec.Library.Database.ForeignKeyAction.SetNull);

            OnMessageAnnounced("Die Spalte collectionpoint.rhythm wird gelöscht...");
            MySqlSchema.DropColumn(connection, "collectionpoint", "rhythm");
        }

        /// <summary>
        /// Copies bin.tariff_id into bin_service_info.tariff_id for service infos with service_type
        /// 0 whose bin has a tariff. The pairs are read into memory, loaded into a session
        /// temporary table with one multi-row INSERT, and applied with a single joined UPDATE.
        /// </summary>
        private static void MigrateCollectionTariffsToBinServiceInfo(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                // The IS NOT NULL filter on b.tariff_id also removes service infos with no
                // matching bin, so this LEFT JOIN yields only matched rows.
                command.CommandText = @"SELECT bsi.id bsi_id, b.tariff_id bin_tariff_id FROM bin_service_info bsi
LEFT JOIN bin b on bsi.bin_id = b.id
WHERE bsi.service_type = 0
AND b.tariff_id IS NOT NULL;";

                List<string> tuples = new List<string>();
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A service info with id 5 whose bin has tariff 2 becomes the tuple (5,
                        // 2).
                        int complaintId = (int)reader["bsi_id"];
                        int vehicleId = (int)reader["bin_tariff_id"];
                        tuples.Add($"({complaintId}, {vehicleId})");
                    }

                    // The reader must be closed before the same connection can run the statements
                    // that follow.
                    reader.Close();

                    // With no pairs, nothing is created or updated, which avoids an INSERT with an
                    // empty VALUES list.
                    if (tuples.Count == 0) return;

                    // A temporary table exists only for this connection's session.
                    command.CommandText = @"CREATE TEMPORARY TABLE bsi_tariff_mappings (
    bsi_id INT,
    tariff_id INT
);";
                    command.ExecuteNonQuery();

                    command.CommandText = @"INSERT INTO bsi_tariff_mappings (bsi_id, tariff_id) 
VALUES " + string.Join(",", tuples) + ";";
                    command.ExecuteNonQuery();

                    // Each matched service info receives its bin's tariff. Service infos without a
                    // mapping keep their current tariff_id.
                    command.CommandText = @"UPDATE bin_service_info bsi
JOIN bsi_tariff_mappings m ON m.bsi_id = bsi.id
SET bsi.tariff_id = m.tariff_id;";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Uses the same index definition as DatabaseUpdate326; for object_marker it yields
        /// INDEX_object_marker_external_id.
        /// </summary>
        private static void AddMultiValuedIndexOnExternalId(IDbConnection connection, string tableName)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"CREATE INDEX INDEX_" + tableName + @"_external_id ON " + tableName + @" ( (CAST(external_id AS CHAR(255) ARRAY)) );";

                command.ExecuteNonQuery();
            }
        }
    }
}
