/*
 * Brings the schema to update level 190 by running a fixed sequence of MySqlSchema calls on the
 * connection handed to Execute. Each group of calls is preceded by a progress message raised
 * through OnMessageAnnounced. The steps add columns to vehicle, tour, device, dump_location,
 * bulky_waste_order and staff_planning, rename several cost, invoice and branch columns, and
 * create three new tables with foreign keys. They also rename the staff_planning_entry table and
 * drop two branch columns from fraction. Steps run strictly in source order, so each new table
 * exists before its foreign keys are added.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    /// <summary>
    /// Repräsentiert das Datenbank-Update für Version 1.9.0
    /// </summary>
    public class DatabaseUpdate190 : DatabaseUpdate
    {
        /// <summary>
        /// Erstellt ein neues Datenbank-Update für Version 190
        /// </summary>
        public DatabaseUpdate190()
            : base(190)
        {
        }

        /// <summary>
        /// Führt das Update aus
        /// </summary>
        /// <param name="connection">Der unter <see cref="DatabaseUpdate.UpdateDatabase"/> übergebene Verbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte VEHICLE.CONSUMPTION_PER_HOUR..");
            // The schema name comes from connection.Database, so the column is added in whatever
            // database the connection currently points to. The new double column defaults to "0".
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "consumption_per_hour", MySqlDbType.Double, false, false, false, false, "0", null);

            OnMessageAnnounced("Neue Tabelle COMMUNITY_REGION");
            // The column list is built in order and passed to CreateTable with "id" as the primary
            // key column. The variable is reassigned further down for dump_location_default_staff,
            // so the two tables never share column definitions.
            var columns = new System.Collections.Generic.List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, false, true, null));
            columns.Add(new ColumnSchema("community_id", MySqlDbType.Int32, false, false, false, null));
            columns.Add(new ColumnSchema("name", MySqlDbType.VarChar, false, false, false, null));
            columns.Add(new ColumnSchema("coordinates", MySqlDbType.Text, false, false, null));
            // CreateTable and AddForeignKey take a MySqlConnection, so this explicit cast throws
            // InvalidCastException if any other IDbConnection implementation is passed in.
            MySqlSchema.CreateTable((MySqlConnection)connection, "community_region", columns, "id", Engine.InnoDB);
            // This needs the table created on the previous line and an existing community.id
            // column. With both actions set to Restrict, a community row referenced by a region
            // cannot be deleted or have its id changed while that region remains.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "community_region", "community_id", "community", "id", "FK_community_region_community", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

            OnMessageAnnounced("Spalten anpassen für Fahrzeugkosten");
            // Rename receives type, flags and default as well as the new name, so it redefines the
            // column as it renames it. All three cost columns become doubles with default "0".
            MySqlSchema.Rename(connection, "vehicle", "costs", "costs_vehicle_per_hour", MySqlDbType.Double, false, false, "0");
            MySqlSchema.Rename(connection, "vehicle", "costs_one_loader", "costs_driver_per_hour", MySqlDbType.Double, false, false, "0");
            MySqlSchema.Rename(connection, "vehicle", "costs_two_loaders", "costs_loader_per_hour", MySqlDbType.Double, false, false, "0");

            OnMessageAnnounced("Neue Spalte BULKY_WASTE_ORDER.INVOICE_ADDRESS");
            // The new text column defaults to an empty string rather than "0".
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "invoice_address", MySqlDbType.Text, false, false, false, false, "", null);

            OnMessageAnnounced("Spalte BULKY_WASTE_ORDER.CHARGED --> INVOICE_STATUS");
            // The renamed column is redefined as Int32 with default "0".
            MySqlSchema.Rename(connection, "bulky_waste_order", "charged", "invoice_status", MySqlDbType.Int32, false, false, "0");

            OnMessageAnnounced("Neue Spalte branches_3 für VEHICLE, TOUR, DEVICE");
            // In each of vehicle, tour and device, branches is renamed to branches_1 before
            // branches_3 is added. These Rename calls pass true as their seventh argument, where
            // the other renames in this update pass false. The branches_3 AddColumn calls likewise
            // pass true as their sixth argument, unlike the other added columns.
            MySqlSchema.Rename(connection, "vehicle", "branches", "branches_1", MySqlDbType.Int64, false, true, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "branches_3", MySqlDbType.Int64, true, false, false, false, "0", null);
            MySqlSchema.Rename(connection, "tour", "branches", "branches_1", MySqlDbType.Int64, false, true, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "branches_3", MySqlDbType.Int64, true, false, false, false, "0", null);
            MySqlSchema.Rename(connection, "device", "branches", "branches_1", MySqlDbType.Int64, false, true, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "device", "branches_3", MySqlDbType.Int64, true, false, false, false, "0", null);

            OnMessageAnnounced("Neue Spalte TOUR.STAFF_REQUIREMENT_GROUP");
            // The same staff_requirement_group column, a varchar with an empty-string default, is
            // added here to tour and in the next step to dump_location.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "staff_requirement_group", MySqlDbType.VarChar, false, false, false, false, "", null);

            OnMessageAnnounced("Neue Spalte DUMP_LOCATION.STAFF_REQUIREMENT_GROUP");
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "staff_requirement_group", MySqlDbType.VarChar, false, false, false, false, "", null);

            OnMessageAnnounced("Neue Spalten DUMP_LOCATION.STAFF_REQUIREMENT_...");
            // These seven integer columns, one per weekday from Monday to Sunday, each default to
            // "0".
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "staff_requirement_monday", MySqlDbType.Int32, false, false, false, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "staff_requirement_tuesday", MySqlDbType.Int32, false, false, false, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "staff_requirement_wednesday", MySqlDbType.Int32, false, false, false, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "staff_requirement_thursday", MySqlDbType.Int32, false, false, false, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "staff_requirement_friday", MySqlDbType.Int32, false, false, false, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "staff_requirement_saturday", MySqlDbType.Int32, false, false, false, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "staff_requirement_sunday", MySqlDbType.Int32, false, false, false, false, "0", null);

            OnMessageAnnounced("Neue Tabelle DUMP_LOCATION_DEFAULT_STAFF");
            columns = new System.Collections.Generic.List<ColumnSchema>();
            // Every column in this table is built with the five-argument ColumnSchema constructor.
            // Only weekday has a default, "0"; the id and both key columns pass null.
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, false, true, null));
            columns.Add(new ColumnSchema("dump_location_id", MySqlDbType.Int32, true, false, null));
            columns.Add(new ColumnSchema("employee_id", MySqlDbType.Int32, true, false, null));
            columns.Add(new ColumnSchema("weekday", MySqlDbType.Int32, true, false, "0"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "dump_location_default_staff", columns, "id", Engine.InnoDB);
            // Two foreign keys tie each default-staff row to dump_location and to employee, both
            // with Restrict on both actions. A dump location or employee referenced here therefore
            // cannot be deleted until its rows in this table are removed.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "dump_location_default_staff", "dump_location_id", "dump_location", "id", "FK_dump_location_default_staff_dump_location", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "dump_location_default_staff", "employee_id", "employee", "id", "FK_dump_location_default_staff_employee", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

            OnMessageAnnounced("Neue Spalten in STAFF_PLANNING");
            // Both counters are integers with default "0".
            MySqlSchema.AddColumn(connection, connection.Database, "staff_planning", "expected_dump_location_count", MySqlDbType.Int32, false, false, false, false, "0", null);
            MySqlSchema.AddColumn(connection, connection.Database, "staff_planning", "planned_dump_location_count", MySqlDbType.Int32, false, false, false, false, "0", null);

            OnMessageAnnounced("Anpassung der Tabelle STAFF_PLANNING_ENTRY");
            // This two-argument overload renames the table itself, not a column. From this level
            // on, the old entry rows are found only under staff_planning_tour_entry.
            MySqlSchema.Rename(connection, "staff_planning_entry", "staff_planning_tour_entry");

            OnMessageAnnounced("Neue Tabelle STAFF_PLANNING_DUMP_LOCATION_ENTRY");
            var staff_planning_dump_location_entry_columns = new System.Collections.Generic.List<ColumnSchema>();
            // This list uses the six-argument ColumnSchema constructor, with true as the third
            // argument for every column, unlike the community_region list.
            staff_planning_dump_location_entry_columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            staff_planning_dump_location_entry_columns.Add(new ColumnSchema("date", MySqlDbType.DateTime, true, false, false, null));
            staff_planning_dump_location_entry_columns.Add(new ColumnSchema("dump_location_id", MySqlDbType.Int32, true, false, false, null));
            staff_planning_dump_location_entry_columns.Add(new ColumnSchema("employee_id", MySqlDbType.Int32, true, false, false, null));
            MySqlSchema.CreateTable((MySqlConnection)connection, "staff_planning_dump_location_entry", staff_planning_dump_location_entry_columns, "id", Engine.InnoDB);
            // Unlike the other foreign keys in this update, the second action here is
            // ForeignKeyAction.Default rather than Restrict.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_dump_location_entry", "dump_location_id", "dump_location", "id", "FK_staff_planning_dump_location_entry_dump_location", ForeignKeyAction.Restrict, ForeignKeyAction.Default);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_dump_location_entry", "employee_id", "employee", "id", "FK_staff_planning_dump_location_entry_employee", ForeignKeyAction.Restrict, ForeignKeyAction.Default);

            OnMessageAnnounced("Spalten mit branches in FRACTION löschen");
            // Both branch columns are removed from fraction, along with their data. Code reading
            // fraction.branches or fraction.branches_2 fails after this update.
            MySqlSchema.DropColumn(connection, "fraction", "branches");
            MySqlSchema.DropColumn(connection, "fraction", "branches_2");

            OnMessageAnnounced("Neue Spalte IGNORE_FOR_STAFF_PLANNING in DUMP_LOCATION");
            // The flag is an Int16 with default "0".
            MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "ignore_for_staff_planning", MySqlDbType.Int16, false, false, false, false, "0", null);
        }
    }
}
