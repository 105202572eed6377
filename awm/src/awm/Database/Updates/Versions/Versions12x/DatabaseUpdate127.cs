/*
 * Adds three Int32 columns to the cluster table: use_collectionpoint_servicetime,
 * use_collectionvat_servicetime and sequence. Each call passes connection.Database as the schema
 * and "0" as the last argument, and none of the three additions depends on another.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate127 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate127() : base(127)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte USE_COLLECTIONPOINT_SERVICETIME zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "use_collectionpoint_servicetime", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte USE_COLLECTIONVAT_SERVICETIME zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "use_collectionvat_servicetime", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte SEQUENCE zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "sequence", MySqlDbType.Int32, false, false, false, false, "0");
        }
    }
}
