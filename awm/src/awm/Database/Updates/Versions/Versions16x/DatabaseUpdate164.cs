/*
 * Schema update that extends tour and employee, renames bulky_waste_holidays to holidays, rewires
 * collection_exception, and creates the tables employee_calendar_entry, staff_planning_entry,
 * staff_planning and staff_planning_log. Execute works through these steps in a fixed order. It
 * announces each step through OnMessageAnnounced before calling the MySqlSchema helpers. Each new
 * column or table exists before a foreign key is added to it, and holidays is renamed before later
 * steps address it by its new name. Many helper calls cast the connection to MySqlConnection, so
 * Execute needs a MySQL connection to get past them.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

using MySql.Data.MySqlClient;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    /// <summary>
    /// Update for version 164; all its work happens in Execute, which the base class calls with an
    /// open connection.
    /// </summary>
    public class DatabaseUpdate164 : DatabaseUpdate
    {
        public DatabaseUpdate164() : base(164) { }

        /// <summary>
        /// Runs every step in sequence with no error handling, so a failing helper call leaves the
        /// schema partly changed by whatever ran before it.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalten für Stammpersonal zur Tabelle TOUR hinzu");
            // The five default crew columns on tour are added with the string "NULL" as their
            // default argument. They must exist before the AddForeignKey calls below can tie them
            // to employee.id.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "default_driver_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "default_codriver1_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "default_codriver2_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "default_codriver3_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "default_codriver4_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            // The explicit cast throws InvalidCastException when the connection is not a
            // MySqlConnection. Each crew column gets its own named constraint, with NoAction
            // passed first and Cascade second.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "default_driver_id", "employee", "id", "FK_tour_default_driver_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "default_codriver1_id", "employee", "id", "FK_tour_default_codriver1_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "default_codriver2_id", "employee", "id", "FK_tour_default_codriver2_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "default_codriver3_id", "employee", "id", "FK_tour_default_codriver3_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "default_codriver4_id", "employee", "id", "FK_tour_default_codriver4_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Füge Spalte photo zur Tabelle EMPLOYEE hinzu");
            // Unlike the tour columns above, this call passes a C# null rather than the string
            // "NULL" as the default argument.
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "image", MySqlDbType.LongBlob, false, false, false, false, null, null);

            OnMessageAnnounced("Tabelle BULKY__WASTE__HOLIDAYS in HOLIDAYS umbennen");
            // This rename has to come first, because the replacement_date column and the
            // collection_exception foreign key further down both name the table as holidays.
            MySqlSchema.Rename(connection, "bulky_waste_holidays", "holidays");

            OnMessageAnnounced("Füge Spalte replacement__date zur Tabelle HOLIDAYS hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "holidays", "replacement_date", MySqlDbType.DateTime, false, false, false, false, null, null);

            OnMessageAnnounced("Erstelle Tabelle EMPLOYEE__CALENDAR__ENTRY");
            // Each ColumnSchema gives a name, a MySqlDbType, three flags and a default string.
            // Only state has a non-empty default, "0".
            var employeeCalendarEntryColumns = new List<ColumnSchema>();
            employeeCalendarEntryColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            employeeCalendarEntryColumns.Add(new ColumnSchema("id_employee", MySqlDbType.Int32, true, false, false, ""));
            employeeCalendarEntryColumns.Add(new ColumnSchema("date", MySqlDbType.DateTime, true, false, false, ""));
            employeeCalendarEntryColumns.Add(new ColumnSchema("state", MySqlDbType.Int32, true, false, false, "0"));
            // The "id" argument names the primary key column. InnoDB is the MySQL engine that
            // enforces foreign keys, which the next line relies on.
            MySqlSchema.CreateTable((MySqlConnection)connection, "employee_calendar_entry", employeeCalendarEntryColumns, "id", Engine.InnoDb);
            // Both actions are NoAction here, unlike the tour constraints, which pass Cascade as
            // their second action.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "employee_calendar_entry", "id_employee", "employee", "id", "FK_employee_calendar_item_id_employee", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);


            OnMessageAnnounced("Erstelle Tabelle STAFF__PLANNING__ENTRY");
            var staffPlanningEntryColumns = new List<ColumnSchema>();
            // Only id and date are built with the first flag set; tour, vehicle and crew columns
            // are built with it cleared.
            staffPlanningEntryColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("date", MySqlDbType.DateTime, true, false, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("tour_id", MySqlDbType.Int32, false, false, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("vehicle_id", MySqlDbType.Int32, false, false, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("driver_id", MySqlDbType.Int32, false, false, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("codriver1_id", MySqlDbType.Int32, false, false, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("codriver2_id", MySqlDbType.Int32, false, false, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("codriver3_id", MySqlDbType.Int32, false, false, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("codriver4_id", MySqlDbType.Int32, false, false, false, ""));
            staffPlanningEntryColumns.Add(new ColumnSchema("is_additional", MySqlDbType.Int16, false, false, false, "0"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "staff_planning_entry", staffPlanningEntryColumns, "id", Engine.InnoDb);
            // Seven foreign keys link the entry to tour, vehicle and employee. The crew columns on
            // tour were added above, and every key passes NoAction then Cascade.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_entry", "tour_id", "tour", "id", "FK_staff_planning_entry_tour_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_entry", "vehicle_id", "vehicle", "id", "FK_staff_planning_entry_vehicle_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_entry", "driver_id", "employee", "id", "FK_staff_planning_entry_driver_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_entry", "codriver1_id", "employee", "id", "FK_staff_planning_entry_codriver1_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_entry", "codriver2_id", "employee", "id", "FK_staff_planning_entry_codriver2_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_entry", "codriver3_id", "employee", "id", "FK_staff_planning_entry_codriver3_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_entry", "codriver4_id", "employee", "id", "FK_staff_planning_entry_codriver4_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Erstelle Tabelle STAFF__PLANNING");
            // staff_planning gets no foreign keys. Its counters and flags are Int16 columns that
            // all default to "0".
            var staffPlanningColumns = new List<ColumnSchema>();
            staffPlanningColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            staffPlanningColumns.Add(new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, ""));
            staffPlanningColumns.Add(new ColumnSchema("date", MySqlDbType.DateTime, true, false, false, ""));
            staffPlanningColumns.Add(new ColumnSchema("expected_tour_count", MySqlDbType.Int16, false, false, false, "0"));
            staffPlanningColumns.Add(new ColumnSchema("planned_tour_count", MySqlDbType.Int16, false, false, false, "0"));
            staffPlanningColumns.Add(new ColumnSchema("released", MySqlDbType.Int16, false, false, false, "0"));
            staffPlanningColumns.Add(new ColumnSchema("vehicles_valid", MySqlDbType.Int16, false, false, false, "0"));
            staffPlanningColumns.Add(new ColumnSchema("drivers_valid", MySqlDbType.Int16, false, false, false, "0"));
            staffPlanningColumns.Add(new ColumnSchema("employees_available", MySqlDbType.Int16, false, false, false, "0"));
            staffPlanningColumns.Add(new ColumnSchema("employees_used_multiply", MySqlDbType.Int16, false, false, false, "0"));
            staffPlanningColumns.Add(new ColumnSchema("vehicles_used_multiply", MySqlDbType.Int16, false, false, false, "0"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "staff_planning", staffPlanningColumns, "id", Engine.InnoDb);

            OnMessageAnnounced("Unnötige Spalten löschen");
            MySqlSchema.DropColumn(connection, "holidays", "replacement_date");
            // Both foreign keys are dropped before the columns id_fraction and id_tour, because
            // MySQL refuses to drop a column that a foreign key constraint still uses.
            MySqlSchema.DropForeignKey(connection, "collection_exception", "FK_collection_exception_fraction");
            MySqlSchema.DropForeignKey(connection, "collection_exception", "FK_collection_exception_tour");
            MySqlSchema.DropColumn(connection, "collection_exception", "id_fraction");
            MySqlSchema.DropColumn(connection, "collection_exception", "id_tour");

            // The new id_holiday reference replaces the dropped tour and fraction references. Its
            // foreign key targets holidays, which exists under that name only because of the
            // rename earlier in this method.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_exception", "id_holiday", MySqlDbType.Int32, false, false, false, false, null, null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_exception", "id_holiday", "holidays", "id", "FK_collection_exception_holiday_id_holidays_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Erstelle Tabelle STAFF__PLANNING__LOG");
            var staffPlanningLogColumns = new List<ColumnSchema>();
            staffPlanningLogColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            staffPlanningLogColumns.Add(new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, ""));
            staffPlanningLogColumns.Add(new ColumnSchema("id_employee", MySqlDbType.Int32, true, false, false, ""));
            // The VarChar columns here and in the other ColumnSchema lists pass no length.
            staffPlanningLogColumns.Add(new ColumnSchema("useraccount", MySqlDbType.VarChar, true, false, false, ""));
            staffPlanningLogColumns.Add(new ColumnSchema("description", MySqlDbType.Text, true, false, false, ""));
            MySqlSchema.CreateTable((MySqlConnection)connection, "staff_planning_log", staffPlanningLogColumns, "id", Engine.InnoDb);
            // Like the calendar entry constraint, this one passes NoAction for both actions.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "staff_planning_log", "id_employee", "employee", "id", "FK_staff_planning_log_employee_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
        }
    }
}
