/*
 * Creates customer_location with a foreign key to customer, then points mission_stop at these
 * locations instead of collection points. The old foreign key is dropped first and every
 * mission_stop row is deleted. Only then is id_collectionpoint renamed to id_location and tied to
 * customer_location. The delete lets the new key be added, because customer_location has just been
 * created and is empty, so no existing stop value could match a row in it.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate123 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate123() : base(123)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            // ------------------------------------------------------------------- //
            //  New table for customer addresses
            // ------------------------------------------------------------------- //
            OnMessageAnnounced("Erstelle Tabelle CUSTOMER_LOCATION");

            // Text columns get the empty string as their last argument. country, position and
            // is_deleted get "0".
            List<ColumnSchema> locationSchema = new List<ColumnSchema>()
            {
                new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, true, null),
                new ColumnSchema("id_customer", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, null),
                new ColumnSchema("street", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, ""),
                new ColumnSchema("housenumber", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, ""),
                new ColumnSchema("zipcode", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, ""),
                new ColumnSchema("city", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, ""),
                new ColumnSchema("country", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "0"),
                new ColumnSchema("position", MySql.Data.MySqlClient.MySqlDbType.Int64, false, false, true, "0"),
                new ColumnSchema("is_deleted", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, "0"),
            };

            // No Engine argument is passed here, unlike the other new tables in these steps, so
            // the library's default applies.
            MySqlSchema.CreateTable((MySqlConnection)connection, "customer_location", locationSchema, "id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "customer_location", "id_customer", "customer", "id", "FK_customer_location_id_customer");

            // ------------------------------------------------------------------- //
            //  Update mission_stop table
            // ------------------------------------------------------------------- //

            MySqlSchema.DropForeignKey(connection, "mission_stop", "FK_mission_stop_collection_point");

            OnMessageAnnounced("Entferne alle Aufträge");
            using (var command = connection.CreateCommand())
            {
                // Removes every stop, with no WHERE clause. Their collection point ids could not
                // be carried over into id_location, which must reference customer_location.
                command.CommandText = "DELETE FROM mission_stop";
                command.ExecuteNonQuery();
            }

            // The column is renamed in place as Int32. This runs after the delete, so the column
            // holds no values when the foreign key below is added.
            MySqlSchema.Rename(connection, "mission_stop", "id_collectionpoint", "id_location", MySqlDbType.Int32, true, false, null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "mission_stop", "id_location", "customer_location", "id", "FK_mission_stop_id_location");
        }
    }
}
