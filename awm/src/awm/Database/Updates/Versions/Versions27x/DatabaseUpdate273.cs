/*
 * Schema update 273 adds the text column external_id to community without a default or position.
 * The sealed class only overrides Execute and passes 273 to the base as its version.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public sealed class DatabaseUpdate273 : DatabaseUpdate
    {
        public DatabaseUpdate273() : base(273)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte community.external_id hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "community", "external_id", MySqlDbType.Text, false, false, false, false, null, null);
        }
    }
}
