/*
 * Schema update 276 removes two external-id columns from bin_change_management and renames
 * local_bin_id and local_collectionpoint_id to bin_id and collectionpoint_id. It then replaces the
 * two foreign keys on those columns. The old keys are dropped by their old names, which keep the
 * local_ prefix after the rename. The new keys are added only after the Rename calls, because they
 * name the new columns.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public sealed class DatabaseUpdate276 : DatabaseUpdate
    {
        public DatabaseUpdate276() : base(276)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Entferne Spalten aus Tabelle „bin_change_management“");
            MySqlSchema.DropColumn(connection, "bin_change_management", "remote_bin_external_id");
            MySqlSchema.DropColumn(connection, "bin_change_management", "remote_collectionpoint_external_id");

            this.OnMessageAnnounced("Benenne Spalten und Constraints in Tabelle „bin_change_management“ um");
            // Rename passes the column type Int32 again, so the column keeps an integer type under
            // its new name.
            MySqlSchema.Rename(
                connection,
                "bin_change_management",
                "local_bin_id",
                "bin_id",
                MySqlDbType.Int32,
                false,
                false,
                null
            );

            MySqlSchema.Rename(
                connection,
                "bin_change_management",
                "local_collectionpoint_id",
                "collectionpoint_id",
                MySqlDbType.Int32,
                false,
                false,
                null
            );

            MySqlSchema.DropForeignKey(connection, "bin_change_management", "FK_bin_change_management_local_bin_id");
            MySqlSchema.DropForeignKey(connection, "bin_change_management", "FK_bin_change_management_local_collectionpoint_id");
            // SetNull as an action requires bin_id and collectionpoint_id to allow NULL, which
            // MySQL checks when the key is created. The referenced tables are bin and
            // collectionpoint.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "bin_id", "bin", "id", "FK_bin_change_management_bin", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "collectionpoint_id", "collectionpoint", "id", "FK_bin_change_management_collectionpoint", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);
        }
    }
}
