/*
 * Schema update 275 drops cluster_bin_tariff and creates cluster_collection_tariff in its place,
 * then drops and recreates cluster_bin_type with foreign keys to cluster and bin_type. No rows are
 * copied, so the contents of both dropped tables are gone after this update. Each table is created
 * before its keys are added, and cluster_bin_type must be dropped before it can be created again
 * under the same name.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public sealed class DatabaseUpdate275 : DatabaseUpdate
    {
        public DatabaseUpdate275() : base(275)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Ersetze Tabelle „cluster_bin_tariff“ durch „cluster_collection_tariff“");
            MySqlSchema.DropTable((MySqlConnection)connection, "cluster_bin_tariff");
            var columns = new List<ColumnSchema>() {
                        new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                        new ColumnSchema("cluster_id", MySqlDbType.Int32, true, false, null),
                        new ColumnSchema("collection_tariff_id", MySqlDbType.Int32, true, false, null)
            };
            MySqlSchema.CreateTable((MySqlConnection)connection, "cluster_collection_tariff", columns, "id", Engine.InnoDB);
            // cluster_collection_tariff links a cluster to a collection_tariff row. With NoAction
            // on both sides, MySQL refuses to delete or re-key a cluster or tariff that a row here
            // still references.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster_collection_tariff", "cluster_id", "cluster", "id", "FK_cluster_collection_tariff_cluster", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster_collection_tariff", "collection_tariff_id", "collection_tariff", "id", "FK_cluster_collection_tariff_collection_tariff", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            this.OnMessageAnnounced("Erstelle Tabelle „cluster_bin_type“ neu mit korrekten Constraints");
            MySqlSchema.DropTable((MySqlConnection)connection, "cluster_bin_type");
            var binTypeColumns = new List<ColumnSchema>() {
                        new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                        new ColumnSchema("cluster_id", MySqlDbType.Int32, true, false, null),
                        new ColumnSchema("type_id", MySqlDbType.Int32, true, false, null)
            };
            MySqlSchema.CreateTable((MySqlConnection)connection, "cluster_bin_type", binTypeColumns, "id", Engine.InnoDB);
            // type_id points at bin_type.id; the new table otherwise has the same three integer
            // columns as cluster_collection_tariff.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster_bin_type", "cluster_id", "cluster", "id", "FK_cluster_bin_type_cluster", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster_bin_type", "type_id", "bin_type", "id", "FK_cluster_bin_type_bin_type", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
        }
    }
}
