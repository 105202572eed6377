/*
 * Adds a VarChar column groupname to the vehicle table.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate87 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate87() : base(87)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //NEUE SPALTE
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "groupname", MySqlDbType.VarChar, false, false, false, false, "");
            // The progress message is announced only after AddColumn has returned, so it does not
            // appear if that call throws.
            OnMessageAnnounced("Füge Spalte GROUPNAME zu Tabelle VEHICLE hinzu");
        }
    }
}
