/*
 * Moves the chipnumber column from collectionpoint to collectionvat as schema step 108. The new
 * column is added first and the old one is dropped afterwards. No values are copied between them,
 * so chip numbers stored on collectionpoint are not carried over.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate108 : DatabaseUpdate
    {
        public DatabaseUpdate108() : base(108)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte CHIPNUMBER zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "chipnumber", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Entferne Spalte CHIPNUMBER aus der Tabelle COLLECTIONPOINT");
            MySqlSchema.DropColumn(connection, "collectionpoint", "chipnumber");
        }
    }
}
