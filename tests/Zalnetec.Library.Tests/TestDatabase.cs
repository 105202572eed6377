using System;
using System.Configuration;
using MySql.Data.MySqlClient;
using Zalnetec.Library.Database;

namespace Zalnetec.Library.Tests
{
    /// <summary>
    /// The test database from settings: environment variable, else App.config appSettings, else the CI default.
    /// </summary>
    internal static class TestDatabase
    {
        private static string Setting(string env, string key, string fallback)
        {
            return Environment.GetEnvironmentVariable(env) ?? ConfigurationManager.AppSettings[key] ?? fallback;
        }

        public static DatabaseAccessConfiguration Access(string database = null)
        {
            return new DatabaseAccessConfiguration
            {
                DatabaseHostname = Setting("AWM_DB_HOST", "DbHost", "127.0.0.1"),
                DatabasePort = int.Parse(Setting("AWM_DB_PORT", "DbPort", "3306")),
                DatabaseUsername = Setting("AWM_DB_USER", "DbUser", "awm"),
                DatabasePassword = Setting("AWM_DB_PASSWORD", "DbPassword", "awm"),
                DatabaseName = database ?? Setting("AWM_DB_NAME", "DbName", "awm_test"),
            };
        }

        public static void Execute(DatabaseAccessConfiguration access, string sql)
        {
            using (var connection = new MySqlConnection(access.ToMySqlConnectionString()))
            {
                connection.Open();
                new MySqlCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }
}
