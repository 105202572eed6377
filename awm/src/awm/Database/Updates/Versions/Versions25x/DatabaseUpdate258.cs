/*
 * Adds a released column to driver_notification_list, then marks every row already in the table as
 * released by setting it to 1.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    public class DatabaseUpdate258 : DatabaseUpdate
    {
        public DatabaseUpdate258() : base(258)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte released in Tabelle driver_notification_list hinzu und setze Wert für bestehende Kommentare auf 1");
            MySqlSchema.AddColumn(connection, connection.Database, "driver_notification_list", "released", MySqlDbType.Int32, false, false, true, false, "0", null);
            using (IDbCommand com = connection.CreateCommand())
            {
                // The UPDATE has no WHERE clause, so it sets all rows present at this point. It
                // must follow AddColumn, and rows inserted later are not touched by it.
                com.CommandText = @"UPDATE driver_notification_list SET released = 1";
                com.ExecuteNonQuery();
            }
        }
    }
}
