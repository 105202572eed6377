/*
 * Schema update 277 adds two varchar columns, zone and groupname, to collection_exception, both
 * without a default or position. One announced message covers both calls, and if the second call
 * fails, zone has already been added.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public sealed class DatabaseUpdate277 : DatabaseUpdate
    {
        public DatabaseUpdate277() : base(277)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge Spalten zur Tabelle „collection_exception“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_exception", "zone", MySqlDbType.VarChar, false, false, false, false, null, null);
            MySqlSchema.AddColumn(connection, connection.Database, "collection_exception", "groupname", MySqlDbType.VarChar, false, false, false, false, null, null);
        }
    }
}
