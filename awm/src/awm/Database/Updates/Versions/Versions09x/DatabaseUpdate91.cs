/*
 * Adds numeric columns to three tables as schema step 91: two Int32 columns on tracking, five
 * Double average-speed columns on tour, and four of the same speed columns on simulation_item.
 * Each addition is announced through OnMessageAnnounced and then made with MySqlSchema.AddColumn
 * in the connection's current database, with "0" as the trailing argument every time. No rows are
 * read or rewritten, so the calls depend on nothing but their order.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    public class DatabaseUpdate91 : DatabaseUpdate
    {
        /// <summary>
        /// The number 91 handed to the base constructor is the version number this step carries.
        /// </summary>
        public DatabaseUpdate91() : base(91)
        {
        }

        /// <summary>
        /// Each AddColumn call passes connection.Database as the schema, so the columns go into
        /// whatever database the connection was opened on.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte MINIMUM_CONNECTION_LENGTH zur Tabelle TRACKING hinzu");
            // Both tracking additions are Int32, while every speed column added to tour and
            // simulation_item below is Double.
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "minimum_connection_length", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte DUMP_ZONE zur Tabelle TRACKING hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tracking", "dump_zone", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_APPROACH zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "avg_speed_approach", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_DUMP zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "avg_speed_dump", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_DUMP_DRIVING zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "avg_speed_dump_driving", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_RETURN zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "avg_speed_return", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_NO_COLLECTION zur Tabelle TOUR hinzu");
            // avg_speed_no_collection is the only speed column added to tour alone;
            // simulation_item gets the other four names.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "avg_speed_no_collection", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            // simulation_item receives the same column names, types and arguments as the matching
            // tour columns above.
            OnMessageAnnounced("Füge Spalte AVG_SPEED_APPROACH zur Tabelle SIMULATION_ITEM hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "avg_speed_approach", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_DUMP zur Tabelle SIMULATION_ITEM hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "avg_speed_dump", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_DUMP_DRIVING zur Tabelle SIMULATION_ITEM hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "avg_speed_dump_driving", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_RETURN zur Tabelle SIMULATION_ITEM hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "avg_speed_return", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");
        }
    }
}
