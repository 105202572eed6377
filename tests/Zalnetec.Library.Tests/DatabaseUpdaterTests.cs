using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using Xunit;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.Updates;

namespace Zalnetec.Library.Tests
{
    // Found by name in this assembly; declared out of order on purpose.
    public class DatabaseUpdate3 : AppliedUpdate { public DatabaseUpdate3() : base(3) { } }
    public class DatabaseUpdate1 : AppliedUpdate { public DatabaseUpdate1() : base(1) { } }
    public class DatabaseUpdate4 : AppliedUpdate { public DatabaseUpdate4() : base(4) { } }
    public class DatabaseUpdate2 : AppliedUpdate { public DatabaseUpdate2() : base(2) { } }

    public abstract class AppliedUpdate : DatabaseUpdate
    {
        protected AppliedUpdate(int version) : base(version) { }

        protected override void Execute(IDbConnection connection)
        {
            var cmd = new MySqlCommand("INSERT INTO applied (version) VALUES (?version)", (MySqlConnection)connection);
            cmd.Parameters.AddWithValue("version", Version);
            cmd.ExecuteNonQuery();
        }
    }

    public class TestUpdater : DatabaseUpdater
    {
        public TestUpdater(DatabaseAccessConfiguration access) : base(access) { }

        public override string UpdateAssemblyName => typeof(TestUpdater).Assembly.Location;
        public override int SupportedVersion => 3;

        public override IDbConnection GetConnection()
        {
            var connection = new MySqlConnection(DatabaseAccess.ToMySqlConnectionString());
            connection.Open();
            return connection;
        }
    }

    public class DatabaseUpdaterTests
    {
        [Fact]
        public void AppliesMissingVersionsInOrderThenNothing()
        {
            // A database of its own, since the system table's name is fixed.
            var root = TestDatabase.Access();
            var access = TestDatabase.Access(root.DatabaseName + "_updates");
            TestDatabase.Execute(root, $"DROP DATABASE IF EXISTS {access.DatabaseName}; CREATE DATABASE {access.DatabaseName}");
            try
            {
                TestDatabase.Execute(access, "CREATE TABLE system (attribute VARCHAR(50), value VARCHAR(50)); INSERT INTO system VALUES ('version', '1');"
                    + "CREATE TABLE applied (seq INT AUTO_INCREMENT PRIMARY KEY, version INT)");

                var updater = new TestUpdater(access);
                var finished = new List<DatabaseUpdateEventArgs>();
                updater.UpdatingFinished += (_, e) => finished.Add(e);
                updater.UpdatingFailed += (_, e) => Assert.Fail(e.Message);

                updater.InstallUpdates();
                updater.InstallUpdates();

                var applied = new List<int>();
                using (var connection = (MySqlConnection)updater.GetConnection())
                {
                    Assert.Equal(3, updater.GetInstalledDatabaseVersion(connection));
                    using (var reader = new MySqlCommand("SELECT version FROM applied ORDER BY seq", connection).ExecuteReader())
                        while (reader.Read()) applied.Add(reader.GetInt32(0));
                }
                Assert.Equal(new[] { 2, 3 }, applied);
                Assert.Equal(new[] { true, false }, new[] { finished[0].UpdatesInstalled, finished[1].UpdatesInstalled });
            }
            finally
            {
                TestDatabase.Execute(root, $"DROP DATABASE IF EXISTS {access.DatabaseName}");
            }
        }

        /// <summary>
        /// A new database without the system table is version 0; on a database that has it, a version query that fails
        /// (here the server ends the connection) is thrown rather than read as version 0, which would run every update again.
        /// </summary>
        [Fact]
        public void AFailingVersionQueryIsNotReadAsVersion0()
        {
            var root = TestDatabase.Access();
            var access = TestDatabase.Access(root.DatabaseName + "_updates");
            TestDatabase.Execute(root, $"DROP DATABASE IF EXISTS {access.DatabaseName}; CREATE DATABASE {access.DatabaseName}");
            try
            {
                var updater = new TestUpdater(access);
                using (var connection = (MySqlConnection)updater.GetConnection())
                    Assert.Equal(0, updater.GetInstalledDatabaseVersion(connection));

                TestDatabase.Execute(access, "CREATE TABLE system (attribute VARCHAR(50), value VARCHAR(50)); INSERT INTO system VALUES ('version', '2')");
                using (var connection = (MySqlConnection)updater.GetConnection())
                {
                    TestDatabase.Execute(access, $"KILL {connection.ServerThread}");
                    Assert.ThrowsAny<MySqlException>(() => updater.GetInstalledDatabaseVersion(connection));
                }
            }
            finally
            {
                TestDatabase.Execute(root, $"DROP DATABASE IF EXISTS {access.DatabaseName}");
            }
        }
    }
}
