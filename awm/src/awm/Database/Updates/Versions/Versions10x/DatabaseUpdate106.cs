/*
 * Schema update 106 adds a required change time to vehicle_history and distance and duration
 * totals to tour. It also adds two service time switches to simulation_fraction and a point type
 * to simulation_item and cluster. Execute first adds last_change, fills it in every existing row
 * and only then tightens the column with Modify. Each remaining AddColumn call follows a German
 * status text passed to OnMessageAnnounced. One command object is created up front and used for
 * the single UPDATE.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate106 : DatabaseUpdate
    {
        public DatabaseUpdate106() : base(106)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // The command lives for the whole method but runs only the UPDATE below; the schema
            // helpers take the connection, not this command.
            using (IDbCommand command = connection.CreateCommand())
            {
                OnMessageAnnounced("Füge die Spalte LAST_CHANGE zur Tabelle VEHICLE_HISTORY hinzu");
                // No trailing string is passed here, so the UPDATE below supplies the value for
                // rows already present.
                MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "last_change", MySqlDbType.DateTime);


                // Muss auf null gesetzt werden, da die Spalte erst nachträglich auf NOT NULL gesetzt werden darf.
                command.CommandText = "UPDATE vehicle_history SET last_change = '0000-00-00 00:00:00'";
                // The UPDATE has no WHERE clause and writes MySQL's zero datetime into every
                // existing row; if it throws, the method stops before Modify.
                command.ExecuteNonQuery();

                // Wird jetzt auf NOT NULL gesetzt.
                MySqlSchema.Modify(connection, "vehicle_history", "last_change", MySqlDbType.DateTime, true);

                // Tour 
                OnMessageAnnounced("Füge Spalte TOTAL_PERFORMANCE zur Tabelle TOUR hinzu");
                // All thirteen tour columns are Doubles with the same flags and "0" as trailing
                // string; only the names change.
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "total_performance", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DISTANCE_APPROACH zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "distance_approach", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DISTANCE_COLLECTION zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "distance_collection", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DISTANCE_CONNECTION zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "distance_connection", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DISTANCE_DUMP_DRIVING zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "distance_dump_driving", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DISTANCE_DUMP zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "distance_dump", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DISTANCE_RETURN zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "distance_return", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DURATION_APPROACH zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "duration_approach", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DURATION_COLLECTION zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "duration_collection", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DURATION_CONNECTION zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "duration_connection", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DURATION_DUMP_DRIVING zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "duration_dump_driving", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DURATION_DUMP zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "duration_dump", MySqlDbType.Double, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte DURATION_RETURN zur Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "duration_return", MySqlDbType.Double, false, false, false, false, "0");

                // Simulation_Fraction
                OnMessageAnnounced("Füge Spalte USE_COLLECTIONPOINT_SERVICETIME zur Tabelle SIMULATION_FRACTION hinzu");
                // Both switches are Int32 columns with "0", one per service time column name.
                MySqlSchema.AddColumn(connection, connection.Database, "simulation_fraction", "use_collectionpoint_servicetime", MySqlDbType.Int32, false, false, false, false, "0");
                OnMessageAnnounced("Füge Spalte USE_COLLECTIONVAT_SERVICETIME zur Tabelle SIMULATION_FRACTION hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "simulation_fraction", "use_collectionvat_servicetime", MySqlDbType.Int32, false, false, false, false, "0");

                // Simulation_Item
                OnMessageAnnounced("Füge Spalte COLLECTIONPOINT_TYPE zur Tabelle SIMULATION_ITEM hinzu");
                // simulation_item and cluster both get collectionpoint_type with the same trailing
                // "31", so the two calls must stay in step if that value changes.
                MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "collectionpoint_type", MySqlDbType.Int32, false, false, false, false, "31");

                // Cluster
                OnMessageAnnounced("Füge Spalte COLLECTIONPOINT_TYPE zur Tabelle CLUSTER hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "cluster", "collectionpoint_type", MySqlDbType.Int32, false, false, false, false, "31");
            }
        }
    }
}
