/*
 * Version 321 schema step: creates the service_journal table, adds two decimal amount columns with
 * raw SQL, links the journal to a collection tariff and to five possible origin tables through
 * foreign keys, and finally adds a check constraint requiring exactly one of those five origin
 * references to be set. The constraint comes last, after every column it names exists; since the
 * table is brand new and still empty, no existing row can make adding it fail.
 */
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate321 : DatabaseUpdate
    {
        public DatabaseUpdate321() : base(321)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue Tabelle „service_journal“…");
            // is_cancelled defaults to bit 0 and last_change to CURRENT_TIMESTAMP; the five origin
            // id columns at the end are the ones the check constraint counts.
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "service_journal", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true),
                new ColumnSchema("created", MySql.Data.MySqlClient.MySqlDbType.DateTime, true),
                new ColumnSchema("created_by", MySql.Data.MySqlClient.MySqlDbType.VarChar, true, false),
                new ColumnSchema("deleted", MySql.Data.MySqlClient.MySqlDbType.DateTime,false),
                new ColumnSchema("deleted_by", MySql.Data.MySqlClient.MySqlDbType.VarChar,false),
                new ColumnSchema("last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("last_change_by", MySql.Data.MySqlClient.MySqlDbType.VarChar, true),
                new ColumnSchema("external_id", MySql.Data.MySqlClient.MySqlDbType.VarChar),
                new ColumnSchema("service_period_from", MySql.Data.MySqlClient.MySqlDbType.DateTime, true),
                new ColumnSchema("service_period_until", MySql.Data.MySqlClient.MySqlDbType.DateTime, true),
                new ColumnSchema("collection_tariff_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false),
                new ColumnSchema("is_cancelled", MySql.Data.MySqlClient.MySqlDbType.Bit, true, false, "b\'0\'"),
                new ColumnSchema("collection_event_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false),
                new ColumnSchema("cleaning_event_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false),
                new ColumnSchema("bin_change_management_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false),
                new ColumnSchema("bin_service_info_id", MySql.Data.MySqlClient.MySqlDbType.Int32,false, false),
                new ColumnSchema("complaint_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false),
            }, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            using var command = connection.CreateCommand();
            // Raw SQL spells out precision and scale: DECIMAL(7,2) holds up to 99999.99 and
            // DECIMAL(9,4) up to 99999.9999. canned_net_amount can be NOT NULL without a default
            // only because the table has no rows yet.
            command.CommandText = @"ALTER TABLE service_journal 
ADD COLUMN `canned_net_amount` DECIMAL(7,2) NOT NULL,
ADD COLUMN `canned_quantity` DECIMAL(9,4) DEFAULT NULL;";
                    
            command.ExecuteNonQuery();

            OnMessageAnnounced("Füge Fremdschlüssel in Tabelle „service_journal“ hinzu…");
            // All six keys use Restrict, so a referenced tariff or origin row cannot be deleted
            // while a journal entry points to it.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "service_journal", "collection_tariff_id", "collection_tariff", "id",
                "FK_service_journal_collection_tariff", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "service_journal", "collection_event_id", "collection_event", "id",
                "FK_service_journal_collection_event", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "service_journal", "cleaning_event_id", "cleaning_event", "id",
                "FK_service_journal_cleaning_event", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "service_journal", "bin_change_management_id", "bin_change_management", "id",
                "FK_service_journal_bin_change_management", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "service_journal", "bin_service_info_id", "bin_service_info", "id",
                "FK_service_journal_bin_service_info", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "service_journal", "complaint_id", "complaint", "id",
                "FK_service_journal_complaint", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

            OnMessageAnnounced("Füge Constraint in Tabelle „service_journal“ hinzu…");
            AddCheckConstraintForNumberOfForeignKeys(connection);
        }

        /// <summary>
        /// Each IS NOT NULL test evaluates to 1 or 0 in MySQL, and the sum must equal 1: with only
        /// collection_event_id set the sum is 1 and the row is accepted; with collection_event_id
        /// and complaint_id both set it is 2, and with none set it is 0, and both of those are
        /// rejected.
        /// </summary>
        private static void AddCheckConstraintForNumberOfForeignKeys(IDbConnection connection)
        {
            using var command = connection.CreateCommand();
            // The ALTER runs inside a transaction; any exception rolls it back and is rethrown, so
            // the update run sees the failure.
            using var transaction = connection.BeginTransaction();
            try
            {
                command.CommandText = @"ALTER TABLE service_journal ADD CONSTRAINT CHECK_service_journal_references_exactly_one_origin CHECK (
(collection_event_id IS NOT NULL) + 
(cleaning_event_id IS NOT NULL) +
(bin_change_management_id IS NOT NULL) +
(bin_service_info_id IS NOT NULL) +
(complaint_id IS NOT NULL) = 1)";
                        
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
