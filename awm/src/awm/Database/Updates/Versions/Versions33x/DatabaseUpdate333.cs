/*
 * Version 333 schema step: moves blocklisting of bins from flags on bin into a separate table. It
 * creates bin_blocklist_entry with a foreign key to bin, copies one entry for each currently
 * blacklisted bin, and then renames the old bin.is_blacklisted and bin.lock_reason columns with a
 * _to_drop suffix rather than dropping them. The migration must run before the renames, because
 * its SELECT reads the columns under their old names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.Types;

namespace zalnetec.awm.Database.Updates.Versions.Versions33x
{
    public sealed class DatabaseUpdate333 : DatabaseUpdate
    {
        public DatabaseUpdate333() : base(333)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue Tabelle „bin_blocklist_entry“…");
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "bin_blocklist_entry", new List<ColumnSchema>
            {
                new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true),
                new ColumnSchema("created", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("created_by", MySql.Data.MySqlClient.MySqlDbType.VarChar, true, false),
                new ColumnSchema("deleted", MySql.Data.MySqlClient.MySqlDbType.DateTime, false),
                new ColumnSchema("deleted_by", MySql.Data.MySqlClient.MySqlDbType.VarChar, false),
                new ColumnSchema("last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("last_change_by", MySql.Data.MySqlClient.MySqlDbType.VarChar, true),
                new ColumnSchema("bin_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true),
                new ColumnSchema("valid_from", MySql.Data.MySqlClient.MySqlDbType.DateTime, false),
                new ColumnSchema("valid_until", MySql.Data.MySqlClient.MySqlDbType.DateTime, false),
                new ColumnSchema("comment", MySql.Data.MySqlClient.MySqlDbType.Text, null),
            }, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Füge Fremdschlüssel in Tabelle „bin_blocklist_entry“ hinzu…");
            // Cascade on both actions ties each entry to its bin, so changes to or removal of a
            // bin carry over to its entries.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "bin_blocklist_entry", "bin_id", "bin", "id", "FK_bin_blocklist_entry_bin", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            
            MigrateBlocklist(connection);

            OnMessageAnnounced("Die Spalte 'bin.is_blacklisted' wird in 'bin.is_blacklisted_to_drop' umbenannt, um diese später zu löschen…");
            // Renaming keeps the old values in place until version 334 drops these columns.
            MySqlSchema.Rename(connection, "bin", "is_blacklisted", "is_blacklisted_to_drop", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "0");

            OnMessageAnnounced("Die Spalte 'bin.lock_reason' wird in 'bin.lock_reason_to_drop' umbenannt, um diese später zu löschen…");
            MySqlSchema.Rename(connection, "bin", "lock_reason", "lock_reason_to_drop", MySql.Data.MySqlClient.MySqlDbType.Text);
        }

        private void MigrateBlocklist(IDbConnection connection)
        {
            using var command = connection.CreateCommand();
            // Only rows with is_blacklisted = 1 are read; bins whose deleted time is set are
            // included as well.
            command.CommandText = @"SELECT id, deleted, lock_reason
FROM bin
WHERE is_blacklisted = 1; ";
            var queryList = new List<string>();
            var parameterList = new List<KeyValuePair<string, object>>();
            using (var dataReader = command.ExecuteReader())
            {
                while (dataReader.Read())
                {
                    var binId = dataReader.GetInt("id");
                    var reason = dataReader.GetString("lock_reason");
                    DateTime? deleted = null;
                    if (dataReader["deleted"] != DBNull.Value)
                    {
                        // A stored deleted time is carried over as valid_until; a NULL deleted
                        // time is written as DBNull below.
                        deleted = ((MySqlDateTime) dataReader["deleted"]).Value;
                    }

                    // The row's position in queryList numbers its parameters: for two blacklisted
                    // bins the VALUES part becomes two tuples using @binId0, @validUntil0,
                    // @comment0 and @binId1, @validUntil1, @comment1, with six parameters in all.
                    var index = queryList.Count;
                    queryList.Add(string.Format("('Initiale Daten-Migration', 'Initiale Daten-Migration', @binId{0}, @validUntil{0}, @comment{0})", index));
                    parameterList.Add(new KeyValuePair<string, object>($"@binId{index}", binId));
                    parameterList.Add(new KeyValuePair<string, object>($"@validUntil{index}", deleted.HasValue ? (object)deleted.Value : DBNull.Value));
                    // A NULL lock_reason is stored as an empty comment.
                    parameterList.Add(new KeyValuePair<string, object>($"@comment{index}", reason ?? string.Empty));
                }
                // The reader is closed before the same command is reused, since the connection
                // cannot run the INSERT while a reader is still open on it.
                dataReader.Close();

                if (queryList.Count == 0)
                {
                    // With no blacklisted bins nothing is inserted; a VALUES list with no tuples
                    // would not be valid SQL.
                    return;
                }        

                // All entries go in one INSERT; created is left to its CURRENT_TIMESTAMP default
                // and valid_from stays NULL.
                command.CommandText = @"INSERT INTO bin_blocklist_entry (created_by, last_change_by, bin_id, valid_until, comment) 
VALUES " + string.Join(",", queryList) + ";";

                foreach (var parameter in parameterList)
                {
                    var dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = parameter.Key;
                    dbParameter.Value = parameter.Value;
                    command.Parameters.Add(dbParameter);
                }
                
                command.ExecuteNonQuery();
            }
        }
    }
}
