/*
 * Adds collection_tariff.concurrent_usage and folds the allow_multiple_bin_service_infos system
 * setting into it. When the setting is on, every tariff gets concurrent_usage 2, and the setting
 * row is deleted either way. The read, the update and the delete run in one transaction, which is
 * rolled back with the exception rethrown on any failure.
 */
using Zalnetec.Library.Database.MySql;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions32x
{
    public sealed class DatabaseUpdate329 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {

        public DatabaseUpdate329()
            : base(329)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte 'collection_tariff.concurrent_usage' hinzufügen...");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "concurrent_usage", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, true, false, "0");

            OnMessageAnnounced("Einstellungen für Verwendung von mehreren BSIs migrieren...");
            MigrateMultipleBinServiceInfoSystemTableParameter(connection);
        }

        private static void MigrateMultipleBinServiceInfoSystemTableParameter(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Stays false when the setting row is missing, so tariffs keep the
                        // concurrent_usage value that AddColumn gave them.
                        bool allowMultipleBsis = false;

                        command.CommandText = @"SELECT value FROM `system` WHERE attribute = 'allow_multiple_bin_service_infos' LIMIT 1;";
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            // Because of LIMIT 1, this loop runs at most once.
                            while (reader.Read())
                            {
                                string value = (string)reader["value"];
                                // Only the exact strings "true" and "1" count; "True", "yes" or
                                // "0" leave it false. A NULL value fails the string cast, which
                                // triggers the rollback.
                                allowMultipleBsis = value == "true" || value == "1";
                            }
                        }

                        if (allowMultipleBsis)
                        {
                            command.CommandText = @"UPDATE collection_tariff SET concurrent_usage = 2;";
                            command.ExecuteNonQuery();
                        }

                        // The setting is removed whether or not it was on, so afterwards its
                        // meaning lives only in concurrent_usage.
                        command.CommandText = @"DELETE FROM `system` WHERE attribute = 'allow_multiple_bin_service_infos'";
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
