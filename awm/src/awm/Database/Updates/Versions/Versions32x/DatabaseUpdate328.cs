/*
 * Adds bulky_waste_address.district and reworks bin_change_management. That table gets a binary
 * group_key and two optional references, to bin_service_info and to bin_customer, each with a
 * cascading foreign key. A CHECK constraint then limits each row to at most one of the two
 * references, MigrateGroupKey gives every row still lacking a group_key its own UUID, and only
 * then is group_key modified again. Last, valid_from in bin_service_info and bin_customer is
 * modified. Each helper runs its statement in a transaction, committing on success and rolling
 * back and rethrowing on failure.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate328 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {

        public DatabaseUpdate328()
            : base(328)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte 'bulky_waste_address.district' hinzufügen...");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_address", "district", MySqlDbType.Text, false, false, false, false, null, "AFTER city");

            OnMessageAnnounced("Neue Spalte 'bin_change_management.group_key' hinzufügen...");
            // group_key later receives the 16-byte values that UUID_TO_BIN produces in
            // MigrateGroupKey.
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "group_key", MySqlDbType.Binary, false, false, false, false, null, "AFTER id");

            OnMessageAnnounced("Neue Spalte 'bin_change_management.bin_service_info_id' hinzufügen...");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "bin_service_info_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null, "AFTER bin_id");

            OnMessageAnnounced("Neue Spalte 'bin_change_management.bin_customer_id' hinzufügen...");
            // bin_customer_id is placed after bin_service_info_id, so that column has to be added
            // first.
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "bin_customer_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, null, "AFTER bin_service_info_id");

            OnMessageAnnounced("Füge den Fremdschlüssel 'FK_bin_change_management_bin_service_info' hinzu...");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "bin_service_info_id", "bin_service_info", "id", "FK_bin_change_management_bin_service_info", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            OnMessageAnnounced("Füge den Fremdschlüssel 'FK_bin_change_management_bin_customer' hinzu...");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_change_management", "bin_customer_id", "bin_customer", "id", "FK_bin_change_management_bin_customer", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade);

            OnMessageAnnounced("Füge die Bedingung 'CHECK_bin_change_management_references_at_most_one' hinzu...");
            // The constraint is added after both columns exist, because its expression names them.
            AddCheckConstraintForNumberOfReferences(connection);

            OnMessageAnnounced("Führe eine Migration für den Gruppen-Schlüssel durch...");
            // Keys are filled before the Modify of group_key below. If that call makes the column
            // NOT NULL, any row left NULL would stop it.
            MigrateGroupKey(connection);

            OnMessageAnnounced("Bearbeite die Spalte 'bin_change_management.group_key'...");
            MySqlSchema.Modify(connection, "bin_change_management", "group_key", MySqlDbType.Binary, true);

            OnMessageAnnounced("Bearbeite die Spalte 'bin_service_info.valid_from'...");
            MySqlSchema.Modify(connection, "bin_service_info", "valid_from", MySqlDbType.DateTime, false);

            OnMessageAnnounced("Bearbeite die Spalte 'bin_customer.valid_from'...");
            MySqlSchema.Modify(connection, "bin_customer", "valid_from", MySqlDbType.DateTime, false);
        }

        private static void AddCheckConstraintForNumberOfReferences(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Each IS NOT NULL test yields 1 or 0, so the sum counts the references
                        // that are set. None set gives 0 and passes, one set gives 1 and passes,
                        // and both set give 2, so the row is rejected.
                        command.CommandText = @"ALTER TABLE bin_change_management ADD CONSTRAINT CHECK_bin_change_management_references_at_most_one CHECK (
(bin_service_info_id IS NOT NULL) +
(bin_customer_id IS NOT NULL) <= 1)";
                        command.ExecuteNonQuery();

                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each bin_change_management row with a NULL group_key a fresh binary UUID, so every
        /// such row forms its own group.
        /// </summary>
        private static void MigrateGroupKey(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // GROUP BY id gives one row per id, so UUID() is evaluated per id and no
                        // two rows share a key. Rows that already have a group_key are not
                        // touched, so a rerun leaves existing keys unchanged.
                        command.CommandText = @"WITH bin_change_management_new_group_key AS (
  SELECT id, UUID_TO_BIN(UUID()) AS new_group_key
  FROM bin_change_management
  GROUP BY id
)
UPDATE bin_change_management INNER JOIN bin_change_management_new_group_key USING (id) SET group_key = new_group_key
WHERE group_key IS NULL";
                        command.ExecuteNonQuery();

                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }
    }
}
