/*
 * Configures the updater for the main schema: it returns "awm.exe" as update assembly name,
 * reports 335 as supported version (the highest update class here), and opens and returns a MySQL
 * connection built from the configured access data.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates
{
    public class AwmDatabaseUpdater : DatabaseUpdater
    {
        public AwmDatabaseUpdater(DatabaseAccessConfiguration access) : base(access)
        {
        }

        public override string UpdateAssemblyName => "awm.exe";
        public override int SupportedVersion => 335;

        public override IDbConnection GetConnection()
        {
            var access = DatabaseAccess.ToMySqlConnectionString(50, 4000);
            var con = new MySql.Data.MySqlClient.MySqlConnection(access);
            con.Open();

            return con;
        }
    }
}
