/*
 * Schema step 155. It adds vehicle_id to container_slot_group, container_type_id to container_slot
 * and four integer columns to vehicle, announcing each before adding it. Every change goes through
 * AddColumn with the plain IDbConnection and connection.Database, so no cast to MySqlConnection
 * happens here.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions15x
{
    public class DatabaseUpdate155 : DatabaseUpdate
    {

        public DatabaseUpdate155()
            : base(155)
        {

        }

        protected override void Execute(IDbConnection connection)
        {

            OnMessageAnnounced("Füge Spalte VEHICLE_ID zur Tabelle CONTAINER_SLOT_GROUP hinzu");
            // The two slot columns pass true as the third flag and null as the last argument. The
            // vehicle columns below pass false and "0" in those places.
            MySqlSchema.AddColumn(connection, connection.Database, "container_slot_group", "vehicle_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, null);

            OnMessageAnnounced("Füge Spalte CONTAINER_TYPE_ID zur Tabelle CONTAINER_SLOT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "container_slot", "container_type_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, null);

            OnMessageAnnounced("Füge Spalte MAX_DRIVING_DURATION zur Tabelle VEHICLE hinzu");
            // The four vehicle columns share one argument list, so existing vehicle rows get "0"
            // in each of them, including both time_window_start and time_window_end.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "max_driving_duration", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte TIME_WINDOW_START zur Tabelle VEHICLE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "time_window_start", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte TIME_WINDOW_END zur Tabelle VEHICLE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "time_window_end", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte HOME_LOCATION_ID zur Tabelle VEHICLE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "home_location_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

        }

    }
}
