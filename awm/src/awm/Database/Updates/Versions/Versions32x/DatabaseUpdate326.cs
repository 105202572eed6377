/*
 * Creates energy_consumption linked to tracking, removes collectionpoint.id_fraction, turns the
 * external_id columns of customer and service_journal into JSON arrays with a multi-valued index
 * each, and drops collection_tariff.volume_to_drop. For each of the two tables the order is fixed:
 * MigrateExternalIds rewrites the stored text into JSON array form, Modify changes the column type
 * to JSON, and AddMultiValuedIndex indexes the array elements. Changing that order would break
 * either the type change or the index creation.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public class DatabaseUpdate326 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate326()
            : base(326)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Tabelle 'energy_consumption' wird erstellt...");
            List<ColumnSchema> columns = new List<ColumnSchema>(4)
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("tracking_id", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("time", MySqlDbType.DateTime, true, false, null),
                new ColumnSchema("consumption_value", MySqlDbType.Double, true, false, null)
            };

            MySqlSchema.CreateTable((MySqlConnection)connection, "energy_consumption", columns, "id", Zalnetec.Library.Database.MySql.Engine.Default);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "energy_consumption", "tracking_id", "tracking", "id", "FK_energy_consumption_tracking");

            OnMessageAnnounced("Spalte 'collectionpoint.id_fraction' wird entfernt ...");
            // The foreign key is dropped before its column, because MySQL will not drop a column
            // that a constraint still uses.
            MySqlSchema.DropForeignKey(connection, "collectionpoint", "FK_collectionpoint_fraction_id");
            MySqlSchema.DropColumn(connection, "collectionpoint", "id_fraction");

            OnMessageAnnounced("Externe IDs in 'customer' und 'service_journal' zu neuem Format migrieren ...");
            MigrateExternalIds(connection, "customer");
            // The type change must follow the rewrite, because MySQL rejects converting text that
            // is not valid JSON into a JSON column.
            MySqlSchema.Modify(connection, "customer", "external_id", MySql.Data.MySqlClient.MySqlDbType.JSON, false);
            AddMultiValuedIndex(connection, "customer");

            MigrateExternalIds(connection, "service_journal");
            MySqlSchema.Modify(connection, "service_journal", "external_id", MySql.Data.MySqlClient.MySqlDbType.JSON, false);
            AddMultiValuedIndex(connection, "service_journal");

            OnMessageAnnounced("Die Spalte 'collection_tariff.volume_to_drop' wird gelöscht...");
            MySqlSchema.DropColumn(connection, "collection_tariff", "volume_to_drop");
        }

        /// <summary>
        /// Rewrites the semicolon-terminated list in external_id into a JSON string array in place.
        /// Example: '#a;#b;' is trimmed to '#a;#b', each ';#' becomes ';", "#' giving '#a;", "#b',
        /// and the wrapping yields ["#a;", "#b;"]. NULL rows and rows already starting with '[' are
        /// left alone, so a rerun does not wrap twice.
        /// </summary>
        private static void MigrateExternalIds(IDbConnection connection, string tableName)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                // Each doubled quote in this verbatim string reaches MySQL as one double quote,
                // and these become the JSON string delimiters.
                command.CommandText = @"UPDATE " + tableName + @"
SET external_id = CONCAT(
  '[""',
  REPLACE(TRIM(TRAILING ';' FROM external_id), ';#', ';"", ""#'),
  ';""]'
)
WHERE external_id IS NOT NULL
AND external_id NOT LIKE '[%';";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates a multi-valued index named INDEX_&lt;table&gt;_external_id over the array
        /// elements cast to CHAR(255). external_id must already be JSON, and an existing index with
        /// that name makes the CREATE fail.
        /// </summary>
        private static void AddMultiValuedIndex(IDbConnection connection, string tableName)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"CREATE INDEX INDEX_" + tableName + @"_external_id ON " + tableName + @" ( (CAST(external_id AS CHAR(255) ARRAY)) );";

                command.ExecuteNonQuery();
            }
        }
    }
}
