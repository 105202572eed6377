/*
 * Update 111 splits the single driving speed of each cluster into four phase speeds and adds two
 * more cluster columns. The four new double columns are added first and filled from
 * avg_speed_driving in one UPDATE. Only then is avg_speed_driving dropped, so every existing
 * cluster keeps its old speed in all four columns. The two columns added at the end need no data
 * copy.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate111 : DatabaseUpdate
    {
        public DatabaseUpdate111() : base(111) 
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle zusätzliche Geschwindigkeitsspalten für CLUSTER");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "avg_speed_approach", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "avg_speed_dump_driving", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "avg_speed_dump", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "avg_speed_return", MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Übernehme Fahrgeschwindigkeit in neue Spalten");
            using (var cmd = connection.CreateCommand())
            {
                // Every row gets the same value in all four columns; for example, a cluster with
                // avg_speed_driving 25 ends up with 25 in avg_speed_approach,
                // avg_speed_dump_driving, avg_speed_dump and avg_speed_return.
                cmd.CommandText = $@"UPDATE cluster SET avg_speed_approach = avg_speed_driving, 
                                                           avg_speed_dump_driving = avg_speed_driving,
                                                           avg_speed_dump = avg_speed_driving, 
                                                           avg_speed_return = avg_speed_driving";
                cmd.ExecuteNonQuery();
            }

            OnMessageAnnounced("Lösche alte Spalte AVG_SPEED_DRIVING");
            // The drop must stay after the UPDATE; if it ran earlier, the copy source would be
            // gone and the statement above would fail.
            MySqlSchema.DropColumn(connection, "cluster", "avg_speed_driving");

            OnMessageAnnounced("Füge Spalte DUMP_AT_END zur Tabelle CLUSTER hinzu");
            // dump_at_end is an integer column and start_weight a double; both are new and are
            // filled with nothing beyond what AddColumn sets.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "dump_at_end", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte START_WEIGHT zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "start_weight", MySqlDbType.Double, false, false, false, false, "0");

        }
    }
}
