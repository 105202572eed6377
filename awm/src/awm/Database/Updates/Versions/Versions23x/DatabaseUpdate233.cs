/*
 * Schema update 233 adds one unique constraint to sensor_battery_level_history over the pair
 * bin_id and time, so after it succeeds the table holds at most one row for each combination of
 * bin and timestamp.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x
{
    public class DatabaseUpdate233 : DatabaseUpdate
    {
        public DatabaseUpdate233()
            : base(233)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge UNIQUE zu sensor_battery_level_history hinzu");
            MySqlSchema.AddUnique((MySqlConnection)connection, "sensor_battery_level_history", new List<string>() { "bin_id", "time" }, "UNIQUE_sensor_battery_level_history");
        }
    }
}
