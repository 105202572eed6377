/*
 * Schema step 183 adds collectiontime and fill_level to collectionvat and a released column to
 * dump_location and vehicle_location. It then sets released to 1 on every existing location row.
 */
using System;
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate183 : DatabaseUpdate
    {
        public DatabaseUpdate183()
            : base(183)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte COLLECTIONTIME zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "collectiontime", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte RELEASED zur Tabelle DUMP_LOCATION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "released", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");
            OnMessageAnnounced("Füge Spalte RELEASED zur Tabelle VEHICLE_LOCATION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_location", "released", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");
            // Both UPDATEs have no WHERE clause, so every row in each table gets 1, replacing the
            // default "0" in rows that already existed. They must run after the two AddColumn
            // calls that create released.
            OnMessageAnnounced("Alle Standorte werden freigegeben");
            using (var command = connection.CreateCommand())
            {
                // One command object serves both statements: CommandText is replaced before each
                // ExecuteNonQuery, and the using block disposes the command afterward.
                command.CommandText = "UPDATE vehicle_location SET released = 1";
                command.ExecuteNonQuery();
                command.CommandText = "UPDATE dump_location SET released = 1";
                command.ExecuteNonQuery();
            }

            OnMessageAnnounced("Füge Spalte FILL_LEVEL zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "fill_level", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, true, false, "0");
        }
    }
}
