/*
 * Schema update 103 gives each cluster an optional vehicle and dump location, plus values for
 * overload, connection overhead, speeds and dump duration. Execute adds each column in turn. For
 * the two references it adds the foreign key right after its column, so the column exists when the
 * key is built. Both reference columns use the short AddColumn overload, which takes no flags or
 * trailing string.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate103 : DatabaseUpdate
    {
        public DatabaseUpdate103() : base(103)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte ID_VEHICLE zur Tabelle CLUSTER hinzu");
            // The SetNull action on the next key needs id_vehicle to accept NULL in MySQL.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "id_vehicle", MySqlDbType.Int32);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster", "id_vehicle", "vehicle", "id", "FK_cluster_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte ALLOW_OVERLOAD zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "allow_overload", MySqlDbType.Int16, false, false, true, false, "0");

            OnMessageAnnounced("Füge Spalte CONNECTIONS_OVERHEAD zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "connections_overhead", MySqlDbType.Int16, false, false, true, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_CONNECTION zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "avg_speed_connection", MySqlDbType.Double, false, false, true, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_DRIVING zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "avg_speed_driving", MySqlDbType.Double, false, false, true, false, "0");

            OnMessageAnnounced("Füge Spalte DUMP_DURATION zur Tabelle CLUSTER hinzu");
            // dump_duration is the only cluster column here that passes "1" rather than "0".
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "dump_duration", MySqlDbType.Int16, false, false, true, false, "1");

            OnMessageAnnounced("Füge Spalte ID_DUMP zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "id_dump", MySqlDbType.Int32);
            // id_dump references the location table, not a table of its own.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster", "id_dump", "location", "id", "FK_cluster_dumploaction", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
        }
    }
}
