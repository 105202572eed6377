/*
 * Version 334 schema step: drops the bin.is_blacklisted_to_drop and bin.lock_reason_to_drop
 * columns that version 333 renamed after moving their data to bin_blocklist_entry. It then
 * redefines bin_change_management.fraction as a nullable VARCHAR(255) in latin1 with the
 * case-insensitive latin1_general_ci collation.
 */
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions33x
{
    public sealed class DatabaseUpdate334 : DatabaseUpdate
    {
        public DatabaseUpdate334() : base(334)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte „bin.is_blacklisted“ entfernen…");
            MySqlSchema.DropColumn(connection, "bin", "is_blacklisted_to_drop");
            
            OnMessageAnnounced("Spalte „bin.lock_reason“ entfernen…");
            MySqlSchema.DropColumn(connection, "bin", "lock_reason_to_drop");

            OnMessageAnnounced("Kollation der Spalte „bin_change_management.fraction“ ändern…");
            using IDbCommand command = connection.CreateCommand();
            // MODIFY COLUMN restates the whole definition, so length, nullability and default are
            // set here together with the character set.
            command.CommandText = @"ALTER TABLE `bin_change_management`
MODIFY COLUMN `fraction` VARCHAR(255)
CHARACTER SET latin1
COLLATE latin1_general_ci
NULL DEFAULT NULL;";
            command.ExecuteNonQuery();
        }
    }
}
