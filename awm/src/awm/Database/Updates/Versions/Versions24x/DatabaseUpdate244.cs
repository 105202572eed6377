/*
 * Adds latitude and longitude Double columns to route_status_entry with identical arguments, so
 * both coordinates share one definition.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    public class DatabaseUpdate244 : DatabaseUpdate
    {
        public DatabaseUpdate244() : base(244)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge LATITUDE und LONGITUDE zur Tabelle ROUTE_STATUS_ENTRY hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "route_status_entry", "latitude", MySqlDbType.Double, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "route_status_entry", "longitude", MySqlDbType.Double, false, false, false, false, "NULL", null);
        }
    }
}
