/*
 * Adds the VarChar columns code and external_id to community_tariff under one progress message.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate204 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate204() : base(204)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Tabelle COMMUNITY_TARIFF erweitern");
            // Both calls use the overload with three booleans and no default argument, like the
            // tour columns of update 203.
            MySqlSchema.AddColumn(connection, connection.Database, "community_tariff", "code", MySqlDbType.VarChar, false, false, false);
            MySqlSchema.AddColumn(connection, connection.Database, "community_tariff", "external_id", MySqlDbType.VarChar, false, false, false);
        }
    }
}
