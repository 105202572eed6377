/*
 * Brings a MySQL schema up to update 153 in one pass over a single open connection. It first sets
 * the schema default to utf8 with utf8_bin. It then creates the container, order and
 * container-slot tables, widens customer_location, vehicle, customer, tour and tracking, and
 * finally sets utf8_bin as the default collation of every table. Tables are built in dependency
 * order so that each new foreign key points at a table that already exists: container_type before
 * container, both before order_item, and order_item before its dump-location and time-window
 * tables.
 */
using Zalnetec.Library;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions15x
{
    /// <summary>
    /// Schema step that passes the number 153 to its DatabaseUpdate base and does all of its work
    /// in Execute.
    /// </summary>
    public class DatabaseUpdate153 : DatabaseUpdate
    {
        public DatabaseUpdate153() : base(153)
        {

        }

        /// <summary>
        /// Runs every change in a fixed order. MySQL commits each CREATE or ALTER statement on its
        /// own, so an exception partway through leaves the earlier tables and columns in place
        /// instead of rolling them back. The casts to MySqlConnection throw InvalidCastException if
        /// any other kind of IDbConnection is passed in.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("DEFAULT COLLATE wird auf utf8_bin umgestellt");
            using (System.Data.IDbCommand cmd = connection.CreateCommand())
            {
                // Changing the schema default only affects tables created afterwards without their
                // own charset. The new tables below pick up utf8_bin, while tables that already
                // exist keep their collation until the loop at the end. connection.Database is the
                // database the connection is currently using, and it is placed inside backticks as
                // an identifier.
                cmd.CommandText = string.Format("ALTER SCHEMA `{0}` DEFAULT CHARACTER SET utf8 DEFAULT COLLATE utf8_bin;", connection.Database);
                cmd.ExecuteNonQuery();
            }

            OnMessageAnnounced("Tabelle CONTAINER_TYPE wird erstellt");
            // id is the auto-increment key that container and order_item point at through their
            // container_type_id columns.
            List<ColumnSchema> container_type = new List<ColumnSchema>();
            container_type.Add(new ColumnSchema { Name = "id", DataType = MySqlDbType.Int32, AutoIncrement = true, NotNull = true });
            container_type.Add(new ColumnSchema { Name = "name", DataType = MySqlDbType.VarChar, DefaultValue = "NULL" });
            container_type.Add(new ColumnSchema { Name = "servicetime", DataType = MySqlDbType.Int32, NotNull = true, DefaultValue = "0" });
            container_type.Add(new ColumnSchema { Name = "dump_duration", DataType = MySqlDbType.Int32, NotNull = true, DefaultValue = "0" });
            container_type.Add(new ColumnSchema { Name = "image", DataType = MySqlDbType.Blob, DefaultValue = "NULL" });
            MySqlSchema.CreateTable((MySqlConnection)connection, "container_type", container_type);
            // A MySQL unique index accepts any number of NULLs. Several container types with no
            // name can therefore coexist, but two with the same name are rejected.
            MySqlSchema.AddUnique((MySqlConnection)connection, "container_type", "name", "UNIQUE_container_type_name");

            OnMessageAnnounced("Tabelle CONTAINER wird erstellt");
            List<ColumnSchema> container = new List<ColumnSchema>();
            container.Add(new ColumnSchema { Name = "id", DataType = MySqlDbType.Int32, NotNull = true, AutoIncrement = true });
            // The three reference columns default to NULL, so a container row can be stored before
            // a type, depot or customer location is assigned.
            container.Add(new ColumnSchema { Name = "container_type_id", DataType = MySqlDbType.Int32, DefaultValue = "NULL" });
            container.Add(new ColumnSchema { Name = "container_depot_id", DataType = MySqlDbType.Int32, DefaultValue = "NULL" });
            container.Add(new ColumnSchema { Name = "customer_location_id", DataType = MySqlDbType.Int32, DefaultValue = "NULL" });
            container.Add(new ColumnSchema { Name = "number", DataType = MySqlDbType.VarChar, DefaultValue = "NULL" });
            // With this default, MySQL writes the current time on insert and refreshes it on every
            // row update. last_change therefore follows the latest modification without the
            // application setting it.
            container.Add(new ColumnSchema { Name = "last_change", DataType = MySqlDbType.DateTime, NotNull = true, DefaultValue = "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP" });
            MySqlSchema.CreateTable((MySqlConnection)connection, "container", container);
            MySqlSchema.AddUnique((MySqlConnection)connection, "container", "number", "UNIQUE_container_number");
            // Needs container_type to exist, which is why that table is created first. A
            // container_type_id with no matching container_type.id is rejected by MySQL.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "container", "container_type_id", "container_type", "id", "FK_container_container_type");

            OnMessageAnnounced("Erstelle Tabelle ORDER_ACTION");
            List<ColumnSchema> order_action = new List<ColumnSchema>();
            order_action.Add(new ColumnSchema { Name = "id", DataType = MySqlDbType.Int32, NotNull = true, AutoIncrement = true });
            order_action.Add(new ColumnSchema { Name = "name", DataType = MySqlDbType.VarChar, NotNull = true, DefaultValue = "" });
            order_action.Add(new ColumnSchema { Name = "action_type", DataType = MySqlDbType.Int32, NotNull = true, DefaultValue = "0" });
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_action", order_action);
            // name is NOT NULL here, so every order action needs a name, and no two actions can
            // share one.
            MySqlSchema.AddUnique((MySqlConnection)connection, "order_action", "name", "UNIQUE_order_action_name");

            OnMessageAnnounced("Erstelle Tabelle ORDER_ITEM");
            List<ColumnSchema> order_item = new List<ColumnSchema>();
            // From here on, columns are built with the positional ColumnSchema constructor instead
            // of property initializers, so each bool's meaning follows that constructor's
            // parameter order.
            order_item.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            order_item.Add(new ColumnSchema("reference_number", MySqlDbType.VarChar, false, false, "NULL"));
            order_item.Add(new ColumnSchema("comment", MySqlDbType.Text, false, false, "NULL"));
            // created_date has the same ON UPDATE default as last_change, so MySQL also rewrites
            // it whenever the row changes.
            order_item.Add(new ColumnSchema("created_date", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"));
            order_item.Add(new ColumnSchema("due_date", MySqlDbType.DateTime, false, false, "NULL"));
            order_item.Add(new ColumnSchema("execution_date", MySqlDbType.DateTime, false, false, "NULL"));
            order_item.Add(new ColumnSchema("customer_location_id", MySqlDbType.Int32, false, false, "NULL"));
            order_item.Add(new ColumnSchema("sequence", MySqlDbType.Int32, false, false, "NULL"));
            order_item.Add(new ColumnSchema("container_id", MySqlDbType.Int32, false, false, "NULL"));
            order_item.Add(new ColumnSchema("container_type_id", MySqlDbType.Int32, false, false, "NULL"));
            order_item.Add(new ColumnSchema("order_action_id", MySqlDbType.Int32, false, false, "NULL"));
            order_item.Add(new ColumnSchema("fraction_id", MySqlDbType.Int32, false, false, "NULL"));
            order_item.Add(new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_item", order_item);
            // Orders without a reference number may exist in any count, but a given reference
            // number can appear on only one order.
            MySqlSchema.AddUnique((MySqlConnection)connection, "order_item", "reference_number", "UNIQUE_order_reference_number");
            // customer_location and fraction are not created in this update, so these keys need
            // those tables to exist already. The customer_location columns added further down do
            // not affect this constraint, which only uses its id.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_item", "customer_location_id", "customer_location", "id", "FK_order_customer_location");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_item", "container_id", "container", "id", "FK_order_container");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_item", "container_type_id", "container_type", "id", "FK_order_container_type");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_item", "order_action_id", "order_action", "id", "FK_order_order_action");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_item", "fraction_id", "fraction", "id", "FK_order_fraction");

            OnMessageAnnounced("Spalten für Tabelle CUSTOMER_LOCATION werden angepasst");
            // AddColumn takes the plain IDbConnection plus the database name, while CreateTable
            // and AddForeignKey take the cast connection. The new columns get NULL defaults, or 0
            // for latitude and longitude, so existing rows receive a value without any data being
            // supplied.
            MySqlSchema.AddColumn(connection, connection.Database, "customer_location", "name", MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "customer_location", "description", MySqlDbType.Text, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "customer_location", "topnumber", MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "customer_location", "latitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "customer_location", "longitude", MySqlDbType.Double, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "customer_location", "district", MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "customer_location", "last_change", MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP");
            // Dropping position removes its stored values as well. Nothing in this method writes
            // them into the new columns first.
            MySqlSchema.DropColumn(connection, "customer_location", "position");

            OnMessageAnnounced("Tabelle CONTAINER_DEPOT wird erstellt");
            List<ColumnSchema> container_depot = new List<ColumnSchema>();
            container_depot.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            // container.container_depot_id got no foreign key above, so creating this table after
            // container causes no ordering error.
            container_depot.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));
            container_depot.Add(new ColumnSchema("street", MySqlDbType.VarChar, false, false, false, ""));
            container_depot.Add(new ColumnSchema("housenumber", MySqlDbType.VarChar, false, false, false, ""));
            container_depot.Add(new ColumnSchema("topnumber", MySqlDbType.VarChar, false, false, false, ""));
            container_depot.Add(new ColumnSchema("zipcode", MySqlDbType.VarChar, false, false, false, ""));
            container_depot.Add(new ColumnSchema("city", MySqlDbType.VarChar, false, false, false, ""));
            container_depot.Add(new ColumnSchema("district", MySqlDbType.VarChar, false, false, false, ""));
            container_depot.Add(new ColumnSchema("country", MySqlDbType.Int32, false, false, false, "0"));
            container_depot.Add(new ColumnSchema("longitude", MySqlDbType.Double, false, false, false, "0"));
            container_depot.Add(new ColumnSchema("latitude", MySqlDbType.Double, false, false, false, "0"));
            container_depot.Add(new ColumnSchema("servicetime", MySqlDbType.Int32, false, false, false, "0"));
            container_depot.Add(new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "container_depot", container_depot);
            MySqlSchema.AddUnique((MySqlConnection)connection, "container_depot", "name", "UNIQUE_container_depot_name");

            OnMessageAnnounced("Tabelle ORDER_DUMP_LOCATION wird erstellt");
            List<ColumnSchema> order_dump = new List<ColumnSchema>();
            // Link table that pairs an order_item with a dump_location, so one order can list
            // several dump locations.
            order_dump.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false));
            order_dump.Add(new ColumnSchema("order_item_id", MySqlDbType.Int32, true, false, false));
            order_dump.Add(new ColumnSchema("dump_location_id", MySqlDbType.Int32, true, false, false));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_dump_location", order_dump);
            // Cascade for both update and delete means that removing an order_item or a
            // dump_location deletes the link rows pointing at it. Changing either id rewrites
            // those links.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_dump_location", "order_item_id", "order_item", "id", "FK_order_dump_location_order_item", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_dump_location", "dump_location_id", "dump_location", "id", "FK_order_dump_location_dump_location", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Tabelle ORDER_TIME_WINDOW wird erstellt");
            List<ColumnSchema> order_time = new List<ColumnSchema>();
            order_time.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false));
            order_time.Add(new ColumnSchema("time_window_start", MySqlDbType.Int32, true, false, false, "0"));
            order_time.Add(new ColumnSchema("time_window_end", MySqlDbType.Int32, true, false, false, "0"));
            order_time.Add(new ColumnSchema("order_item_id", MySqlDbType.Int32, true, false, false));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_time_window", order_time);
            // Deleting an order_item also deletes its time-window rows. For example, an order with
            // two windows loses both rows in the same statement.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_time_window", "order_item_id", "order_item", "id", "FK_order_time_window_order", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Tabelle ORDER_VEHICLE wird erstellt");
            List<ColumnSchema> order_vehicle = new List<ColumnSchema>();
            order_vehicle.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false));
            order_vehicle.Add(new ColumnSchema("vehicle_id", MySqlDbType.Int32, true, false, false, "0"));
            order_vehicle.Add(new ColumnSchema("order_item_id", MySqlDbType.Int32, true, false, false));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_vehicle", order_vehicle);
            // Deleting a vehicle removes its order_vehicle rows through the cascade. vehicle is an
            // existing table here, so it must already be present.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_vehicle", "vehicle_id", "vehicle", "id", "FK_order_vehicle_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Tabelle VEHICLE wird angepasst");
            // home_location_id defaults to NULL, so existing vehicles are not required to have a
            // home location when the column appears.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "home_location_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // Gives vehicle.last_change the same insert-and-update timestamp default that the new
            // tables use.
            MySqlSchema.Modify(connection, "vehicle", "last_change", MySqlDbType.DateTime, true, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP");
            // AddForeignKey takes onUpdate before onDelete: updating a vehicle_location's id is
            // passed on to its vehicles, while deleting one that is still a vehicle's home is
            // blocked.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle", "home_location_id", "vehicle_location", "id", "FK_vehicle_home_location_vehicle_location", ForeignKeyAction.Cascade, ForeignKeyAction.NoAction);

            OnMessageAnnounced("Tabelle CONTAINER_SLOT_GROUP wird erstellt");
            List<ColumnSchema> container_slot_group = new List<ColumnSchema>();
            // container_slot_group must exist before container_slot and
            // vehicle_container_slot_group, because both point their foreign keys at it.
            container_slot_group.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false));
            container_slot_group.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));
            MySqlSchema.CreateTable((MySqlConnection)connection, "container_slot_group", container_slot_group);

            OnMessageAnnounced("Tabelle CONTAINER_SLOT wird erstellt");
            List<ColumnSchema> container_slot = new List<ColumnSchema>();
            container_slot.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false));
            container_slot.Add(new ColumnSchema("empty_count", MySqlDbType.Int32, true, false, false, "0"));
            container_slot.Add(new ColumnSchema("loaded_count", MySqlDbType.Int32, true, false, false, "0"));
            container_slot.Add(new ColumnSchema("container_slot_group_id", MySqlDbType.Int32, true, false, false));
            MySqlSchema.CreateTable((MySqlConnection)connection, "container_slot", container_slot);
            // Deleting a slot group deletes all of its slots along with it.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "container_slot", "container_slot_group_id", "container_slot_group", "id", "FK_container_slot_container_slot_group", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Tabelle VEHICLE_CONTAINER_SLOT_GROUP wird erstellt");
            List<ColumnSchema> vehicle_container_slot_group = new List<ColumnSchema>();
            vehicle_container_slot_group.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false));
            vehicle_container_slot_group.Add(new ColumnSchema("vehicle_id", MySqlDbType.Int32, true, false, false));
            vehicle_container_slot_group.Add(new ColumnSchema("container_slot_group_id", MySqlDbType.Int32, true, false, false));
            MySqlSchema.CreateTable((MySqlConnection)connection, "vehicle_container_slot_group", vehicle_container_slot_group);
            // Together these two keys make the table a many-to-many link between vehicles and slot
            // groups. For example, if vehicle 7 is linked to groups 2 and 3, deleting vehicle 7
            // removes both rows, and deleting group 3 removes only the second.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_container_slot_group", "vehicle_id", "vehicle", "id", "FK_vehicle_container_slot_group_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_container_slot_group", "container_slot_group_id", "container_slot_group", "id", "FK_vehicle_container_slot_group_container_slot_group", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Passe Tabelle CUSTOMER an");
            // Redefines company, fax and contact as VARCHAR columns with a NULL default.
            MySqlSchema.Modify(connection, "customer", "company", MySqlDbType.VarChar, false, "NULL");
            MySqlSchema.Modify(connection, "customer", "fax", MySqlDbType.VarChar, false, "NULL");
            MySqlSchema.Modify(connection, "customer", "contact", MySqlDbType.VarChar, false, "NULL");

            OnMessageAnnounced("Füge Spalte COLOR zur Tabelle TOUR hinzu");
            // Every existing tour receives color 0 when the column is added.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "color", MySqlDbType.Int32, false, false, true, false, "0");

            OnMessageAnnounced("Ändere Spalte RECORDED für Tabelle TRACKING");
            // Redefines recorded as a DATETIME with a NULL default, without the auto-update
            // timestamp used elsewhere in this step.
            MySqlSchema.Modify(connection, "tracking", "recorded", MySqlDbType.DateTime, false, "NULL");

            // Runs last so that every table created or altered above is included in the collation
            // change.
            OnMessageAnnounced("COLLATE wird für alle Tabellen umgestellt");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                List<string> tableNames = new List<string>();
                cmd.CommandText = "SHOW TABLES";
                // All names are read into a list, and the reader is closed before any ALTER runs.
                // MySql.Data does not allow another command on the connection while a data reader
                // is still open.
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // SHOW TABLES returns one row per table in the current database, with the
                        // table name in column 0.
                        tableNames.Add(reader.GetString(0));
                    }
                }

                foreach (string table in tableNames)
                {
                    // A table-level COLLATE sets the default for columns added later. MySQL leaves
                    // the collation of existing columns unchanged unless CONVERT TO is used. The
                    // same command object is reused, with its text replaced on each pass.
                    cmd.CommandText = string.Format("ALTER TABLE `{0}`.`{1}` COLLATE = utf8_bin;", connection.Database, table);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
