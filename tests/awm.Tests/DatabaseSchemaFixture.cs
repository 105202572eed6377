using System;
using System.Configuration;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;
using zalnetec.awm.Database;
using Zalnetec.Library.Database;

namespace awm.Tests
{
    /// <summary>
    /// A new awm database of its own, made as a new user makes it: from the schema file that ships
    /// with awm (awm.sql beside awm.exe).
    /// </summary>
    public class DatabaseSchemaFixture : IDisposable
    {
        public DatabaseAccessConfiguration Access { get; }
        public PrisatraDatabaseFacade Facade { get; }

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
            Execute("mysql", $"DROP DATABASE IF EXISTS `{Access.DatabaseName}`; CREATE DATABASE `{Access.DatabaseName}`");
            Execute(Access.DatabaseName, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "awm.sql")));
            Facade = new PrisatraDatabaseFacade(Access);
        }

        private void Execute(string database, string sql)
        {
            var access = new DatabaseAccessConfiguration { DatabaseHostname = Access.DatabaseHostname, DatabasePort = Access.DatabasePort, DatabaseUsername = Access.DatabaseUsername, DatabasePassword = Access.DatabasePassword, DatabaseName = database, UseSsl = false };
            using (var connection = new MySqlConnection(access.ToMySqlConnectionString()))
            {
                connection.Open();
                new MySqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Execute("mysql", $"DROP DATABASE IF EXISTS `{Access.DatabaseName}`");
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseSchemaFixture> { }
}
