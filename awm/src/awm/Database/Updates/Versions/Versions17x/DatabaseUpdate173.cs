/*
 * Schema step 173 replaces the two packed position columns of collectionpoint, position and
 * pickup_point, with separate latitude and longitude Double columns. It then adds columns to
 * waypoint, bulky_waste_order, complaint and cluster. For each packed column it adds the two new
 * columns, fills them with one UPDATE that unpacks the stored value, and only then drops the old
 * column; dropping it first would lose the coordinates. The new waypoint column gets a foreign key
 * to driver_notification, the table that update 172 creates.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
    public class DatabaseUpdate173 : DatabaseUpdate
    {
        public DatabaseUpdate173()
            : base(173)
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue Spalten für LAT/LON in COLLECTIONPOINT");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "latitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "longitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            using (IDbCommand command = connection.CreateCommand())
            {
                // Latitude is taken from the stored value shifted right by 32 bits, and longitude
                // from the unshifted value. Both halves are cut to 32 bits, masked again, divided
                // by the same constant and shifted by -180. WHERE id IS NOT NULL selects the rows
                // that have an id.
                command.CommandText = "UPDATE collectionpoint SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                command.ExecuteNonQuery();
            }

            MySqlSchema.DropColumn(connection, "collectionpoint", "position");

            OnMessageAnnounced("Erstelle neue Spalten für PickupPointPosition");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_latitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_longitude", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");

            using (IDbCommand command = connection.CreateCommand())
            {
                // This applies the same unpacking as for position, this time reading pickup_point.
                command.CommandText = "UPDATE collectionpoint SET pickup_point_latitude = (((pickup_point >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), pickup_point_longitude = (((pickup_point & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL;";
                command.ExecuteNonQuery();
            }

            MySqlSchema.DropColumn(connection, "collectionpoint", "pickup_point");

            OnMessageAnnounced("Erstelle neue Spalte ID_DRIVER_NOTIFICATION in WAYPOINT");
            MySqlSchema.AddColumn(connection, connection.Database, "waypoint", "id_driver_notification", MySql.Data.MySqlClient.MySqlDbType.Int32);
            // The column has to exist before this foreign key can be added, so the AddColumn call
            // above comes first.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "waypoint", "id_driver_notification", "driver_notification", "id", "FK_waypoint_id_driver_notification", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
        
            OnMessageAnnounced("Erstelle neue Spalte USER_ACCOUNT für BULKY_WASTE_ORDER");
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "useraccount", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Erstelle neue Spalte KIND für COMPLAINT_TYPE");
            // The message names COMPLAINT_TYPE, but this call adds kind to the complaint table;
            // update 174 drops it from complaint and adds it to complaint_type.
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "kind", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Erstelle Spalte HARD_CATEGORY_FILTER für CLUSTER");
            // Named arguments are used here, so only the default value is set and the other
            // parameters keep AddColumn's defaults.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "hard_category_filter", MySql.Data.MySqlClient.MySqlDbType.VarChar, defaultValue: "");
        }
    }
}
