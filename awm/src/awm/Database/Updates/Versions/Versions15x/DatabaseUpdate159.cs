/*
 * Schema step 159. It adds a branches_2 column of type Int64 to vehicle, tour and device, with the
 * same arguments for each, and announces each table before changing it.
 */
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions15x
{
    public class DatabaseUpdate159 : DatabaseUpdate
    {

        public DatabaseUpdate159()
            : base(159)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Tabelle vehicle um Spalte branches__2 erweitern");
            // Existing rows in all three tables start with "0" in branches_2.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "branches_2", MySql.Data.MySqlClient.MySqlDbType.Int64, true, false, false, false, "0");

            OnMessageAnnounced("Tabelle tour um Spalte branches__2 erweitern");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "branches_2", MySql.Data.MySqlClient.MySqlDbType.Int64, true, false, false, false, "0");

            OnMessageAnnounced("Tabelle device um Spalte branches__2 erweitern");
            MySqlSchema.AddColumn(connection, connection.Database, "device", "branches_2", MySql.Data.MySqlClient.MySqlDbType.Int64, true, false, false, false, "0");
        }

    }
}
