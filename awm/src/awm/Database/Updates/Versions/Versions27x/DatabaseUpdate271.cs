/*
 * Schema update 271 adds the varchar column external_name to fraction directly after external_id,
 * with no default value. external_id has to exist in fraction for the AFTER position to resolve.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public class DatabaseUpdate271 : DatabaseUpdate
    {
        public DatabaseUpdate271() : base(271)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge die Spalte EXTERNAL_NAME in der Tabelle FRACTION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "external_name", MySqlDbType.VarChar, false, false, false, false, null, "AFTER external_id");
        }
    }
}
