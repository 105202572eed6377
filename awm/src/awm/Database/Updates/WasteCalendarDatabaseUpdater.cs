/*
 * Configures the updater for a second schema: it returns "Awm.Database.Updates.WasteCalendar.dll"
 * as update assembly name, reports 9 as supported version, and opens and returns a MySQL
 * connection built from the configured access data, just as the main updater does.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates
{
    public class WasteCalendarDatabaseUpdater : DatabaseUpdater
    {
        public WasteCalendarDatabaseUpdater(DatabaseAccessConfiguration access) : base(access)
        {
        }

        public override string UpdateAssemblyName => "Awm.Database.Updates.WasteCalendar.dll";
        public override int SupportedVersion => 9;

        public override IDbConnection GetConnection()
        {
            var access = DatabaseAccess.ToMySqlConnectionString(50, 4000);
            var con = new MySql.Data.MySqlClient.MySqlConnection(access);
            con.Open();

            return con;
        }
    }
}
