/*
 * Schema step 189 announces a message and adds a Text column zone to collectionpoint, passing an
 * empty string as its default rather than "NULL" or null.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate189 : DatabaseUpdate
    {
        public DatabaseUpdate189()
            : base(189)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte ZONE zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "zone", MySqlDbType.Text, false, false, false, false, "");
        }
    }
}
