/*
 * Three schema steps, numbered 150, 151 and 152 through their base constructors, each override
 * Execute to change MySQL tables on the connection they receive. Step 150 adds columns to
 * waypoint, vehicle, cluster and arc, and fills vehicle.net_load from weights already stored; 151
 * and 152 each add one cluster column. Every step passes a status text to OnMessageAnnounced
 * before the statement it describes. All of them use connection.Database as the target schema, so
 * the connection must already point at the application database.
 */
using System;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions15x
{
    public class DatabaseUpdate150 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// The number 150 goes to the base constructor; each class in this file passes its own
        /// number.
        /// </summary>
        public DatabaseUpdate150() : base(150) { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte BLOCK_TYPE zur Tabelle WAYPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "waypoint", "block_type", MySqlDbType.Int16, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte NET_LOAD zur Tabelle VEHICLE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "net_load", MySqlDbType.Double, false, false, false, false, "0");
            OnMessageAnnounced("Berechne Standardwert für NET_LOAD");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // This runs only after net_load exists and updates every row, since there is no
                // WHERE clause. For example, maxweight 18000 and emptyweight 7500 give net_load
                // 10500. If either weight is NULL, MySQL yields NULL for that row.
                cmd.CommandText = "UPDATE vehicle SET net_load = maxweight - emptyweight;";
                cmd.ExecuteNonQuery();
            }

            OnMessageAnnounced("Füge Spalte COMMENT zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "comment", MySqlDbType.Text);

            OnMessageAnnounced("Füge Spalte USE_CUSTOM_SPEEDS zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "use_custom_speeds", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_TRANSFER zur Tabelle ARC hinzu");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // Raw SQL places the column with AFTER avg_speed_connection, and MySQL rejects the
                // statement if arc has no such column. Existing rows receive the DEFAULT 0.
                cmd.CommandText = "ALTER TABLE arc ADD COLUMN avg_speed_transfer DOUBLE NULL DEFAULT 0 AFTER avg_speed_connection;";
                cmd.ExecuteNonQuery();
            }

            OnMessageAnnounced("Füge Spalte LOADING_PERCENTAGE zur Tabelle CLUSTER hinzu");
            // Unlike the earlier cluster columns, the third boolean is true here, and the string
            // passed is "100" rather than "0".
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "loading_percentage", MySqlDbType.Double, false, false, true, false, "100");
        }
    }

    public class DatabaseUpdate151 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate151() : base(151) { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte ALTERNATIVE_DENSITY_COMPRESSED zur Tabelle CLUSTER hinzu");
            // The column written to the table is first_fraction_alternative_density_compressed,
            // which is longer than the name in the status text. Queries need this full name.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "first_fraction_alternative_density_compressed", MySqlDbType.Double, false, false, false, false, "0");
        }
    }

    public class DatabaseUpdate152 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate152() : base(152) { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte COLLECTIONS_PER_YEAR zur Tabelle CLUSTER hinzu");
            // This call passes no string argument after the three booleans, unlike the other
            // AddColumn calls with flags.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "collections_per_year", MySqlDbType.VarChar, false, false, true);
        }
    }
}
