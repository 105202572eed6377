/*
 * Adds a Text column additional_addresses to collectionpoint in the connection's current database.
 * The empty string is passed as the last argument, as for the other text columns in these steps.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate128 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate128() : base(128)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte ADDITIONAL_ADDRESSES zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "additional_addresses", MySqlDbType.Text, false, false, false, false, "");
        }
    }
}
