/*
 * Adds an Int32 column attribute with default 0 to cluster_arc, announcing the step first.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate89 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate89() : base(89)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Spalte ATTRIBUTE wird zur Tabelle CLUSTER_ARC hinzugefügt");
            // Unlike most column additions in these updates, the third boolean passed here is
            // true.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster_arc", "attribute", MySqlDbType.Int32, false, false, true, false, "0");
        }
    }
}
