/*
 * Schema update 162 mostly reshapes the bulky-waste tables from update 160 and touches the tour
 * and collectionpoint tables as well. It adds second and third vehicle columns to tours and zones,
 * and creates bulky_waste_address and bulky_waste_holidays. It then moves bulky_waste_order from
 * collectionpoint_id to address_id, drops collectionpoint.weekdays and adds tour.is_archived. The
 * address table is created before the order's address_id key because that key references it.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    /// <summary>
    /// Datenbank-Update von Version 16 auf 16
    /// </summary>
    public class DatabaseUpdate162 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Erzeugt ein neues 
        /// <see cref="DatabaseUpdate162"/>.
        /// </summary>
        public DatabaseUpdate162()
            : base(162)
        { }

        /// <summary>
        /// Update der Datenbank
        /// </summary>
        /// <param name="connection">Interface to MySQL-datbase</param>
        protected override void Execute(System.Data.IDbConnection connection)
        {
            // update tour table
            OnMessageAnnounced("Füge Spalte groupname zur Tabelle TOUR hinzu");
            // The groupname column is added to the existing tour table as a Text column.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "groupname", MySqlDbType.Text, false, false, false, false, "");

            // Add vehicle2 and vehicle3 for bulky waste table
            OnMessageAnnounced("Füge Spalten vehicle2__id zur Tabelle BULKY__WASTE__TOUR hinzu");
            // The column must be added before the next line's constraint can reference it.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_tour", "vehicle2_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // SetNull needs a nullable column, which matches the "NULL" default passed to
            // AddColumn.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_tour", "vehicle2_id", "vehicle", "id", "FK_bulky_waste_tour_vehicle2", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            // The vehicle3 steps repeat the vehicle2 pattern: add the column first, then its key.
            OnMessageAnnounced("Füge Spalten vehicle3__id zur Tabelle BULKY__WASTE__TOUR hinzu");
            // The vehicle3_id column uses the same flags and default as vehicle2_id.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_tour", "vehicle3_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // The constraint name differs from the vehicle2 key only in its suffix.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_tour", "vehicle3_id", "vehicle", "id", "FK_bulky_waste_tour_vehicle3", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            // The zone's default vehicles mirror the extra tour vehicles.
            OnMessageAnnounced("Füge Spalten default__vehicle2__id zur Tabelle BULKY__WASTE__ZONE hinzu");
            // The column is added before its key, as with the tour columns.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_zone", "default_vehicle2_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // The key uses the same NoAction and SetNull pair as the tour keys.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_zone", "default_vehicle2_id", "vehicle", "id", "FK_bulky_waste_zone_vehicle2", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            // The last of the four vehicle column and key pairs follows.
            OnMessageAnnounced("Füge Spalten default__vehicle3__id zur Tabelle BULKY__WASTE__ZONE hinzu");
            // The default_vehicle3_id column uses the same definition as default_vehicle2_id.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_zone", "default_vehicle3_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // The constraint name must stay unique within the schema.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_zone", "default_vehicle3_id", "vehicle", "id", "FK_bulky_waste_zone_vehicle3", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            // Einführung bulky_waste_address als eigene Bereitstellungsorte statt Kundenobjekt
            OnMessageAnnounced("Erstelle Tabelle BULKY__WASTE__ADDRESS");
            // create table structure
            List<ColumnSchema> columns = new List<ColumnSchema>()
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("name", MySqlDbType.VarChar, true, false, ""),
                new ColumnSchema("customer", MySqlDbType.VarChar, false, false, ""),
                new ColumnSchema("street", MySqlDbType.VarChar, false, false, false, ""),
                new ColumnSchema("housenumber", MySqlDbType.VarChar, false, false, false, ""),
                new ColumnSchema("topnumber", MySqlDbType.VarChar, false, false, false, ""),
                new ColumnSchema("zipcode", MySqlDbType.VarChar, false, false, false, ""),
                new ColumnSchema("city", MySqlDbType.VarChar, false, false, false, ""),
                new ColumnSchema("country", MySqlDbType.Int32, false, false, false, ""),
                new ColumnSchema("latitude", MySqlDbType.Double, false, false, false, "0"),
                new ColumnSchema("longitude", MySqlDbType.Double, false, false, false, "0"),
                new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP"),
            };
            // create table
            MySqlSchema.CreateTable((MySqlConnection)connection, "bulky_waste_address", columns, "id", Engine.InnoDB);
            // no constraints

            // Tabelle für Feiertage bei Sperrmüll
            OnMessageAnnounced("Erstelle Tabelle BULKY__WASTE__HOLIDAYS");
            // create table structure
            List<ColumnSchema> columns2 = new List<ColumnSchema>()
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
                new ColumnSchema("name", MySqlDbType.VarChar, true, false, ""),
                new ColumnSchema("date", MySqlDbType.DateTime, true, false, false, null),
            };
            // create table
            MySqlSchema.CreateTable((MySqlConnection)connection, "bulky_waste_holidays", columns2, "id", Engine.MyISAM);

            // Die Spalte collectionpoint_id entfernen. Wird nicht mehr benötigt nach Umstellung für Adressen
            OnMessageAnnounced("Entferne Spalte collectionpoint__id aus Tabelle BULKY__WASTE__ORDER");
            // MySQL will not drop a column that a foreign key constraint still uses, so the
            // constraint goes first. Its name must match the one given in update 160.
            MySqlSchema.DropForeignKey(connection, "bulky_waste_order", "FK_bulky_waste_order_collectionpoint");
            // Any collectionpoint links stored in existing order rows are lost with this column.
            MySqlSchema.DropColumn(connection, "bulky_waste_order", "collectionpoint_id");
            // The replacement column points orders at bulky_waste_address instead.
            OnMessageAnnounced("Füge Spalte address__id zur Tabelle BULKY__WASTE__ORDER hinzu");
            // The column is added nullable, so existing orders start without an address.
            MySqlSchema.AddColumn(connection, connection.Database, "bulky_waste_order", "address_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // This key references the bulky_waste_address table created earlier in this method.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bulky_waste_order", "address_id", "bulky_waste_address", "id", "FK_bulky_waste_order_address_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            // Spalte WEEKDAYS entfernen
            OnMessageAnnounced("Entferne Spalte WEEKDAYS aus Tabelle COLLECTIONPOINT");
            // The weekdays column is removed from collectionpoint with no data migration first.
            MySqlSchema.DropColumn(connection, "collectionpoint", "weekdays");

            // Neue Spalte IS_ARCHIVED für Tour
            OnMessageAnnounced("Füge Spalte IS_ARCHIVED in Tabelle TOUR hinzu");
            // Existing tours get the default "0" in the new is_archived column.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "is_archived", MySqlDbType.Int32, false, false, false, false, "0");
        }
    }

}
