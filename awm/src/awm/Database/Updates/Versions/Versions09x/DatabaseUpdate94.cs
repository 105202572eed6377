/*
 * Redefines two weight columns of collectionpoint as Double and then adds a third weight column,
 * weight3, as schema step 94; no message is announced for any of the three calls.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    public class DatabaseUpdate94 : DatabaseUpdate
    {
        public DatabaseUpdate94() : base(94)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // The old and new names are equal, so the name stays the same and the call only
            // applies the Double type and the other arguments.
            MySqlSchema.Rename(connection, "collectionpoint", "weight_per_person_and_year", "weight_per_person_and_year", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, "0");
            MySqlSchema.Rename(connection, "collectionpoint", "alternative_weight_per_person_and_year", "alternative_weight_per_person_and_year", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "weight3", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");
        }
    }
}
