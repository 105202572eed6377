/*
 * Schema migration for version 110, run through Execute on an open connection. It renames the
 * staff table to employee and creates employee_history with foreign keys into employee and
 * vehicle. It then adds a released column to vehicle and tour, sets it to 1 on every existing row,
 * and renames the vehicle called 'Standardfahrzeug'. The steps run in a fixed order on one
 * connection, and the foreign key into employee only works because the rename has already
 * happened.
 */
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using Zalnetec.Library.Serialization;


namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate110 : DatabaseUpdate
    {
        /// <summary>
        /// 110 is handed to the DatabaseUpdate base constructor; each update class in this folder
        /// passes its own number the same way.
        /// </summary>
        public DatabaseUpdate110() : base(110) 
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Bennene die Tabelle STAFF in EMPLOYEE um");
            using (var cmd = connection.CreateCommand())
            {
                // Must run before the foreign key further down, which references the table by its
                // new name employee.
                cmd.CommandText = $"RENAME TABLE staff TO employee";
                cmd.ExecuteNonQuery();
            }

            OnMessageAnnounced("Erstelle Tabelle EMPLOYEE_HISTORY");
            var employeeHistoryTableCols = new List<ColumnSchema>();
            employeeHistoryTableCols.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            employeeHistoryTableCols.Add(new ColumnSchema("id_employee", MySqlDbType.Int32, true, false));
            employeeHistoryTableCols.Add(new ColumnSchema("id_vehicle", MySqlDbType.Int32, false, false));
            employeeHistoryTableCols.Add(new ColumnSchema("type", MySqlDbType.Int32, true, false, 0));
            employeeHistoryTableCols.Add(new ColumnSchema("event", MySqlDbType.Int32, true, false, 0));
            employeeHistoryTableCols.Add(new ColumnSchema("time", MySqlDbType.DateTime, true, false));
            // CreateTable and AddForeignKey take a MySqlConnection, so the as cast yields null if
            // the connection is any other IDbConnection type.
            MySqlSchema.CreateTable(connection as MySqlConnection, "employee_history", employeeHistoryTableCols, "id");

            // Both keys are added after CreateTable because they need the new table; the employee
            // key uses Restrict as its second action, while the vehicle key uses SetNull.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "employee_history", "id_employee", "employee", "id", 
                                            "FK_employeehistory_employee", ForeignKeyAction.Cascade, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "employee_history", "id_vehicle", "vehicle", "id",
                                            "FK_employeehistory_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);



            OnMessageAnnounced("Spalte RELEASED wird zur Tabelle VEHICLE hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "released", MySqlDbType.Int32, false, false, true, false, "0");
            using (var cmd = connection.CreateCommand())
            {
                // Marks every row that exists at this point as released = 1, whatever value the
                // new column was created with; rows inserted later get the column's own value.
                cmd.CommandText = $"UPDATE vehicle SET released = 1";
                cmd.ExecuteNonQuery();
            }
            
            OnMessageAnnounced("Spalte RELEASED wird zur Tabelle TOUR hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "released", MySqlDbType.Int32, false, false, true, false, "0");
            using (var cmd = connection.CreateCommand())
            {
                // Same rule as for vehicle: every tour that already exists becomes released = 1.
                cmd.CommandText = $"UPDATE tour SET released = 1";
                cmd.ExecuteNonQuery();
            }
            
            OnMessageAnnounced("'Standardfahrzeug' wird in 'Unbekanntes Fahrzeug' umbenannt");
            using (var cmd = connection.CreateCommand())
            {
                // Only rows whose name is exactly 'Standardfahrzeug' change; if there are none,
                // the statement affects zero rows and raises no error.
                cmd.CommandText = $"UPDATE vehicle SET name = 'Unbekanntes Fahrzeug' WHERE name = 'Standardfahrzeug'";
                cmd.ExecuteNonQuery();
            }

        }
    }
}
