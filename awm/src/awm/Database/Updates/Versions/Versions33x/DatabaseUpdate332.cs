/*
 * Version 332 schema step: adds service_journal.group_key right after id, gives cluster a
 * parent_id column with a foreign key back to cluster itself, and adds
 * collection_tariff.description_app right after description.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions33x
{
    public sealed class DatabaseUpdate332 : DatabaseUpdate
    {
        public DatabaseUpdate332() : base(332)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte 'service_journal.group_key' hinzufügen...");
            MySqlSchema.AddColumn(connection, connection.Database, "service_journal", "group_key", (MySql.Data.MySqlClient.MySqlDbType)754, false, false, true, false, null, "AFTER id");

            OnMessageAnnounced("Neue Spalte 'cluster.parent_id' hinzufügen...");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "parent_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
            // The key references the same table, so any non-null parent_id must name an existing
            // cluster id; the column has to exist before the key is added.
            MySqlSchema.AddForeignKey(connection, "cluster", "parent_id", "cluster", "id", "FK_cluster_parent_id", ForeignKeyAction.Cascade, ForeignKeyAction.NoAction);

            OnMessageAnnounced("Neue Spalte 'collection_tariff.description_app' hinzufügen...");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "description_app", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, null, "AFTER description");
        }
    }
}
