using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;
using zalnetec.awm.Database;
using zalnetec.awm.Database.Updates;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.Updates;

namespace awm.Tests
{
    /// <summary>
    /// Builds the awm schema in a database of its own through AwmDatabaseUpdater and the update
    /// classes, up to the last version MariaDB 10.11 takes (295 uses MySQL 8 SQL).
    /// </summary>
    public class DatabaseSchemaFixture : IDisposable
    {
        public const int LastVersion = 294;

        /// <summary>
        /// The program's updater; under Mono GetUpdates cannot read awm.exe's types (WPF is
        /// missing), so the loadable types are handed over as the base method would collect them.
        /// </summary>
        public class Updater : AwmDatabaseUpdater
        {
            public int Supported = LastVersion;
            public Updater(DatabaseAccessConfiguration access) : base(access) { }
            public override int SupportedVersion => Supported;
            public override IEnumerable<DatabaseUpdate> GetUpdates(int currentVersion, string assemblyName)
            {
                Type[] types;
                try { types = typeof(AwmDatabaseUpdater).Assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                var updates = types.Where(t => t.IsSubclassOf(typeof(DatabaseUpdate))).Select(t => CreateUpdateInstance(currentVersion, t)).Where(u => u != null).ToList();
                updates.Sort();
                return updates;
            }
        }

        public DatabaseAccessConfiguration Access { get; }
        public PrisatraDatabaseFacade Facade { get; }
        /// <summary>Messages and outcome of the runner's pass over the last updates.</summary>
        public List<string> Messages { get; } = new List<string>();
        public DatabaseUpdateEventArgs Finished { get; private set; }

        public DatabaseSchemaFixture()
        {
            var settings = ConfigurationManager.AppSettings;
            Access = new DatabaseAccessConfiguration
            {
                DatabaseHostname = settings["DatabaseHostname"] ?? "127.0.0.1",
                DatabasePort = int.Parse(settings["DatabasePort"] ?? "3306"),
                DatabaseUsername = settings["DatabaseUsername"] ?? "awm",
                DatabasePassword = settings["DatabasePassword"] ?? "awm",
                DatabaseName = settings["DatabaseName"] ?? "awm_schema_test",
                UseSsl = false
            };
            Execute($"DROP DATABASE IF EXISTS `{Access.DatabaseName}`; CREATE DATABASE `{Access.DatabaseName}`");

            // The runner pauses a second before each update: the bulk is applied the same way
            // without the pause, the last updates go through InstallUpdates.
            var updater = new Updater(Access) { Supported = LastVersion - 3 };
            using (var connection = updater.GetConnection())
            {
                foreach (var update in updater.GetUpdates(updater.GetInstalledDatabaseVersion(connection), updater.UpdateAssemblyName))
                {
                    update.ExecuteUpdate(connection);
                }
            }
            updater.Supported = LastVersion;
            updater.MessageAnnounced += (s, e) => Messages.Add(e);
            updater.UpdatingFinished += (s, e) => Finished = e;
            updater.UpdatingFailed += (s, e) => Finished = e;
            updater.InstallUpdates();

            Facade = new PrisatraDatabaseFacade(Access);
        }

        private void Execute(string sql)
        {
            var server = new DatabaseAccessConfiguration { DatabaseHostname = Access.DatabaseHostname, DatabasePort = Access.DatabasePort, DatabaseUsername = Access.DatabaseUsername, DatabasePassword = Access.DatabasePassword, DatabaseName = "mysql", UseSsl = false };
            using (var connection = new MySqlConnection(server.ToMySqlConnectionString()))
            {
                connection.Open();
                new MySqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Execute($"DROP DATABASE IF EXISTS `{Access.DatabaseName}`");
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseSchemaFixture> { }
}
