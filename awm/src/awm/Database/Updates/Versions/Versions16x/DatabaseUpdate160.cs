/*
 * Schema update 160 creates four bulky-waste tables and adds one column to the existing tour
 * table, all on the connection passed to Execute. The table and key calls cast that connection to
 * MySqlConnection, so a connection of another provider type fails with an InvalidCastException.
 * The steps follow the references between tables: bulky_waste_zone comes first because region,
 * tour and order rows point at it, and bulky_waste_tour precedes bulky_waste_order because orders
 * point at tours. Each table is created before its foreign keys are added, and each group of steps
 * opens with a German progress text.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    /// <summary>
    /// Datenbank-Update von Version 15 auf 16
    /// </summary>
    public class DatabaseUpdate160 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Erzeugt ein neues 
        /// <see cref="DatabaseUpdate160"/>.
        /// </summary>
        public DatabaseUpdate160()
            : base(160)
        { }

        /// <summary>
        /// Update der Datenbank
        /// </summary>
        /// <param name="connection">Interface to MySQL-datbase</param>
        protected override void Execute(System.Data.IDbConnection connection)
        {
            // create table bulky_waste_zone
            OnMessageAnnounced("Erstelle Tabelle BULKY__WASTE__ZONE");
            // create table structure
            List<ColumnSchema> columns = new List<ColumnSchema>()
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("name", MySqlDbType.VarChar, true, false, ""),
                new ColumnSchema("default_vehicle_id", MySqlDbType.Int32, false, false, "NULL"),
                new ColumnSchema("default_start_id", MySqlDbType.Int32, false, false, "NULL"),
                new ColumnSchema("default_end_id", MySqlDbType.Int32, false, false, "NULL"),
                new ColumnSchema("default_dump_id", MySqlDbType.Int32, false, false, "NULL"),
                new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"),
                new ColumnSchema("color", MySqlDbType.Int32, true, false, "0"),
            };
            // create table
            MySqlSchema.CreateTable((MySqlConnection)connection, "bulky_waste_zone", columns, "id", Engine.InnoDB);
            // add unique identifier
            MySqlSchema.AddUnique((MySqlConnection)connection, "bulky_waste_zone", "name", "UNIQUE_bulky_waste_zone_name");
            // add constraints
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_zone", "default_vehicle_id", "vehicle", "id", "FK_bulky_waste_zone_vehicle");
            // Start and end both reference vehicle_location, so they need two distinct constraint
            // names. MySQL requires constraint names to be unique within a schema, which is also
            // why every name carries the table name as a prefix.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_zone", "default_start_id", "vehicle_location", "id", "FK_bulky_waste_zone_location_start");
            // This is the second key on vehicle_location. It differs from the start key only in
            // its column and its constraint name.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_zone", "default_end_id", "vehicle_location", "id", "FK_bulky_waste_zone_location_end");
            // Like vehicle, vehicle_location and dump_location are not created by this update.
            // They must already exist when it runs, or the foreign key cannot be added.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_zone", "default_dump_id", "dump_location", "id", "FK_bulky_waste_zone_dump_location");

            // create table bulky_waste_zone_region
            OnMessageAnnounced("Erstelle Tabelle BULKY__WASTE__ZONE__REGION");
            // create table structure
            List<ColumnSchema> columns2 = new List<ColumnSchema>()
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("name", MySqlDbType.VarChar, true, false, ""),
                new ColumnSchema("coordinates", MySqlDbType.Text, false, false, "NULL"),
                new ColumnSchema("zone_id", MySqlDbType.Int32, true, false, null),
                new ColumnSchema("color", MySqlDbType.Int32, true, false, "0"),
            };
            // create table
            MySqlSchema.CreateTable((MySqlConnection)connection, "bulky_waste_zone_region", columns2, "id", Engine.InnoDB);
            // add constraints
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_zone_region", "zone_id", "bulky_waste_zone", "id", "FK_bulky_waste_zone_region_bulky_waste_zone", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);


            // create table bulky_waste_tour
            OnMessageAnnounced("Erstelle Tabelle BULKY__WASTE__TOUR");
            // create table structure
            List<ColumnSchema> columns3 = new List<ColumnSchema>()
                {
                    new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                    new ColumnSchema("execution_date", MySqlDbType.DateTime, true, false, ""),
                    new ColumnSchema("zone_id", MySqlDbType.Int32, false, false, "NULL"),
                    new ColumnSchema("vehicle_id", MySqlDbType.Int32, false, false, "NULL"),
                    new ColumnSchema("start_id", MySqlDbType.Int32, false, false, "NULL"),
                    new ColumnSchema("end_id", MySqlDbType.Int32, false, false, "NULL"),
                    new ColumnSchema("dump_location_id", MySqlDbType.Int32, false, false, "NULL"),
                    new ColumnSchema("released", MySqlDbType.Int16, true, false, "0"),
                    new ColumnSchema("state", MySqlDbType.Int16, true, false, "0"),
                    new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"),
                };
            // This table must exist before bulky_waste_order is created, because that table's
            // tour_id key further down references bulky_waste_tour.id.
            MySqlSchema.CreateTable((MySqlConnection)connection, "bulky_waste_tour", columns3, "id", Engine.InnoDB);
            // add constraints
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_tour", "zone_id", "bulky_waste_zone", "id", "FK_bulky_waste_tour_bulky_waste_zone", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            // The tour keys mirror the zone's default_* columns under their own
            // FK_bulky_waste_tour_* names. This lets a tour store its own vehicle and locations
            // separately from its zone's defaults.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_tour", "vehicle_id", "vehicle", "id", "FK_bulky_waste_tour_vehicle");
            // The start location references vehicle_location, the same target table as the zone's
            // default start.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_tour", "start_id", "vehicle_location", "id", "FK_bulky_waste_tour_location_start");
            // The end location also references vehicle_location. It needs its own constraint name,
            // separate from the start key's.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_tour", "end_id", "vehicle_location", "id", "FK_bulky_waste_tour_location_end");
            // The dump location key links dump_location_id to dump_location.id, parallel to the
            // zone's default_dump_id key.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_tour", "dump_location_id", "dump_location", "id", "FK_bulky_waste_tour_dump_location");

            // create table bulky_waste_order
            OnMessageAnnounced("Erstelle Tabelle BULKY__WASTE__ORDER");
            // create table structure
            List<ColumnSchema> columns4 = new List<ColumnSchema>()
                {
                    new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                    new ColumnSchema("planned_date", MySqlDbType.DateTime, true, false, null),
                    new ColumnSchema("execution_date", MySqlDbType.DateTime, false, false, "NULL"),
                    new ColumnSchema("execution_vehicle_id", MySqlDbType.Int32, false, false, "NULL"),
                    new ColumnSchema("state", MySqlDbType.Int16, true, false, "0"),
                    new ColumnSchema("collectionpoint_id", MySqlDbType.Int32, false, false, "NULL"),
                    new ColumnSchema("description", MySqlDbType.Text, false, false, "NULL"),
                    new ColumnSchema("comment", MySqlDbType.Text, false, false, "NULL"),
                    new ColumnSchema("zone_id", MySqlDbType.Int32, false, false, "NULL"),
                    new ColumnSchema("sequence", MySqlDbType.Int32, false, false, "0"),
                    new ColumnSchema("charged", MySqlDbType.Int16, true, false, "0"),
                    new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"),
                    new ColumnSchema("tour_id", MySqlDbType.Int32, false, false, false, "NULL"),
                };
            // The order table is created last among the new tables because its foreign keys
            // reference both bulky_waste_zone and bulky_waste_tour.
            MySqlSchema.CreateTable((MySqlConnection)connection, "bulky_waste_order", columns4, "id", Engine.InnoDB);
            // add constraints
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order", "execution_vehicle_id", "vehicle", "id", "FK_bulky_waste_order_vehicle_executed", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);
            // Update 162 drops this constraint by the exact name
            // FK_bulky_waste_order_collectionpoint. Renaming it here would break that later
            // DropForeignKey call.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order", "collectionpoint_id", "collectionpoint", "id", "FK_bulky_waste_order_collectionpoint", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);
            // An order's zone key passes Cascade as its second action, the same pair as the tour's
            // zone key. Both differ from the region key, which passes NoAction twice.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order", "zone_id", "bulky_waste_zone", "id", "FK_bulky_waste_order_bulky_waste_zone", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            // SetNull is only accepted by MySQL for a nullable column, so tour_id has to keep its
            // "NULL" default definition for this constraint to be created.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order", "tour_id", "bulky_waste_tour", "id", "FK_bulky_waste_order_bulky_waste_tour", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            // add zone column to table tour
            OnMessageAnnounced("Füge Spalte zone der Tabelle tour hinzu");
            // AddColumn takes the plain IDbConnection plus connection.Database, the name of the
            // schema the connection currently uses. The zone column therefore lands in that
            // schema's tour table.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "zone", MySqlDbType.VarChar, false, false, false, false, "");
        }
    }

}
