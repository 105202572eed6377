/*
 * Update 112 extends several tables. It adds vehicle columns for a default driver and four
 * co-drivers with foreign keys into employee, price_per_ton on fraction and tour, and two speed
 * columns on arc. It also creates a refueling table with keys into employee and vehicle, and adds
 * id_tour and mileage_in_km to employee_history. Every column is added before the foreign key that
 * points from it, and the referenced tables (employee since update 110, vehicle and tour) must
 * already exist.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate112 : DatabaseUpdate
    {
        public DatabaseUpdate112() : base(112) 
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalten für Stammpersonal zur Tabelle VEHICLE hinzu");
            // The five driver columns receive the string "NULL" as the last argument, where the
            // numeric columns of other updates receive "0". All five are added before any foreign
            // key is defined on them.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "default_driver_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "default_codriver1_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "default_codriver2_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "default_codriver3_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "default_codriver4_id", MySqlDbType.Int32, false, false, false, false, "NULL");

            // Each of the five keys points at employee.id with Cascade and SetNull as its two
            // actions; the constraint names differ only in the column suffix, and MySQL requires
            // them to be unique within the schema.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "vehicle", "default_driver_id", "employee", "id", "FK_vehicle_default_driver_id", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "vehicle", "default_codriver1_id", "employee", "id", "FK_vehicle_default_codriver1_id", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "vehicle", "default_codriver2_id", "employee", "id", "FK_vehicle_default_codriver2_id", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "vehicle", "default_codriver3_id", "employee", "id", "FK_vehicle_default_codriver3_id", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "vehicle", "default_codriver4_id", "employee", "id", "FK_vehicle_default_codriver4_id", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);



            OnMessageAnnounced("Füge Spalte PRICE_PER_TON zur Tabelle FRACTION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "price_per_ton", MySqlDbType.Double, false, false, false, false, "0");
            // tour receives a price_per_ton column as well, under the same announcement as
            // fraction.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "price_per_ton", MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_COLLECTION zur Tabelle ARC hinzu");
            // Both arc speed columns are doubles with "0" as the last argument, like the cluster
            // speeds added in update 111.
            MySqlSchema.AddColumn(connection, connection.Database, "arc", "avg_speed_collection", MySqlDbType.Double, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte AVG_SPEED_CONNECTION zur Tabelle ARC hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "arc", "avg_speed_connection", MySqlDbType.Double, false, false, false, false, "0");



            OnMessageAnnounced("Erstelle Tabelle REFUELLING");
            // The table itself is named refueling, while the announcement spells REFUELLING;
            // statements that use this table must use the name passed to CreateTable.
            List<ColumnSchema> refuelingCols = new List<ColumnSchema>();
            // Unlike the tables created in updates 110 and 114, every column here has false as the
            // third ColumnSchema argument, and only id has true as the fourth.
            refuelingCols.Add(new ColumnSchema("id", MySqlDbType.Int32, false, true));
            refuelingCols.Add(new ColumnSchema("id_employee", MySqlDbType.Int32, false, false));
            refuelingCols.Add(new ColumnSchema("id_vehicle", MySqlDbType.Int32, false, false));
            refuelingCols.Add(new ColumnSchema("time", MySqlDbType.Int32, false, false));
            refuelingCols.Add(new ColumnSchema("volume", MySqlDbType.Int32, false, false));
            MySqlSchema.CreateTable(connection as MySqlConnection, "refueling", refuelingCols, "id");

            // Both refueling keys use Cascade and SetNull, like the vehicle driver keys, and are
            // added right after CreateTable so that the table already exists.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "refueling", "id_employee", "employee", "id", "FK_refueling_employee_id",
                ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "refueling", "id_vehicle", "vehicle", "id", "FK_refueling_vehicle_id",
                ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);



            OnMessageAnnounced("Füge Spalte ID_TOUR zur Tabelle EMPLOYEE_HISTORY hinzu");
            // id_tour is added and given its key to tour.id in one block; employee_history exists
            // since update 110.
            MySqlSchema.AddColumn(connection, connection.Database, "employee_history", "id_tour", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "employee_history", "id_tour", "tour", "id", "FK_employee_history_tour_id",
                ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte MILEAGE zur Tabelle EMPLOYEE_HISTORY hinzu");
            // mileage_in_km is a double that receives "NULL" as the last argument and gets no
            // foreign key.
            MySqlSchema.AddColumn(connection, connection.Database, "employee_history", "mileage_in_km", MySqlDbType.Double, false, false, false, false, "NULL");
        }
    }
}
