/*
 * Schema step 184 adds columns to cluster, collectionvat, tour and bin_type. One of them,
 * cluster.id_staff_drop_off_location, is an Int32 reference to vehicle_location.id that a foreign
 * key enforces.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using Zalnetec.Library.Database;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate184 : DatabaseUpdate
    {
        public DatabaseUpdate184()
            : base(184)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte USE_COLLECTIONVAT_COLLECTIONTIME zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "use_collectionvat_collectiontime", MySqlDbType.Int32, false, false, false, false, "0");
            OnMessageAnnounced("Füge Spalte ID_STAFF_DROP_OFF_LOCATION zur Tabelle CLUSTER hinzu");
            // The default here is the text "NULL", not a C# null and not the "0" used by the flag
            // columns.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "id_staff_drop_off_location", MySqlDbType.Int32, false, false, false, false, "NULL");
            // This key is added right after the column it constrains. The cast throws
            // InvalidCastException unless the connection is a MySqlConnection.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster", "id_staff_drop_off_location", "vehicle_location", "id", "FK_cluster_staff_drop_off_location", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte FILL_LEVEL_LAST_CHANGE zur Tabelle COLLECTIONVAT hinzu");
            // fill_level_last_change also gets the text "NULL" as its default, while the numeric
            // columns in this step use "0".
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "fill_level_last_change", MySqlDbType.DateTime, false, false, false, false, "NULL");

            OnMessageAnnounced("Füge Spalte USE_IN_HOLIDAY_WEEK zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "use_in_holiday_week", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte FILL_LEVEL_MAX_SENSOR_VALUE zur Tabelle BIN_TYPE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_type", "fill_level_max_sensor_value", MySqlDbType.Double, false, false, false, false, "0");
        }
    }
}
