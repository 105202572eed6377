/*
 * Schema update that creates employee_availability and employee_contract_type and adds address,
 * date and contract type columns to employee. It also adds one column each to tour, fraction and
 * clusterset. Execute announces each step through OnMessageAnnounced, then calls MySqlSchema
 * helpers. The contract type table is created before employee.contract_type_id references it, and
 * each new column is added before its foreign key.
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
    public class DatabaseUpdate165 : DatabaseUpdate
    {
        /// <summary>
        /// Passes 164's successor number, 165, to the base constructor, matching the class name.
        /// </summary>
        public DatabaseUpdate165() : base(165) { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle EMPLOYEE__AVAILABILITY");
            var employeeAvailabilityColumns = new List<ColumnSchema>();
            employeeAvailabilityColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            employeeAvailabilityColumns.Add(new ColumnSchema("id_employee", MySqlDbType.Int32, true, false, false, ""));
            employeeAvailabilityColumns.Add(new ColumnSchema("begin", MySqlDbType.DateTime, true, false, false, ""));
            // Unlike begin, end is built with the first flag cleared and the string "NULL" as its
            // default.
            employeeAvailabilityColumns.Add(new ColumnSchema("end", MySqlDbType.DateTime, false, false, false, "NULL"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "employee_availability", employeeAvailabilityColumns, "id", Engine.InnoDb);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "employee_availability", "id_employee", "employee", "id", "FK_employee_availability_employee_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            OnMessageAnnounced("Erstelle Tabelle EMPLOYEE__CONTRACT__TYPE");
            var employeeContractTypeColumns = new List<ColumnSchema>();
            employeeContractTypeColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            employeeContractTypeColumns.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));
            MySqlSchema.CreateTable((MySqlConnection)connection, "employee_contract_type", employeeContractTypeColumns, "id", Engine.InnoDb);
            // The unique constraint on name makes MySQL reject a second contract type with the
            // same name.
            MySqlSchema.AddUnique((MySqlConnection)connection, "employee_contract_type", "name", "UNIQUE_employee_contract_type_name");

            OnMessageAnnounced("Füge Spalten zur Tabelle EMPLOYEE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "street", MySqlDbType.VarChar, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "housenumber", MySqlDbType.VarChar, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "zipcode", MySqlDbType.VarChar, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "city", MySqlDbType.VarChar, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "phone_number", MySqlDbType.VarChar, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "date_of_birth", MySqlDbType.DateTime, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "entry_date", MySqlDbType.DateTime, false, false, false, false, "NULL", null);
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "leaving_date", MySqlDbType.DateTime, false, false, false, false, "NULL", null);
            // contract_type_id can reference employee_contract_type only because that table was
            // created a few steps earlier in this method.
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "contract_type_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "employee", "contract_type_id", "employee_contract_type", "id", "FK_employee_employee_contract_type_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);


            OnMessageAnnounced("Füge Spalte ignore__for__staff__planning zur Tabelle TOUR hinzu");
            // Existing tour rows take the default "0" for the new flag; the fraction sequence
            // column below works the same way.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "ignore_for_staff_planning", MySqlDbType.Int16, false, false, false, false, "0", null);

            OnMessageAnnounced("Füge Spalte SEQUENCE zur Tabelle FRACTION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "sequence", MySqlDbType.Int32, false, false, false, false, "0", null);

            OnMessageAnnounced("Füge Spalte FRACTION_ID zur Tabelle CLUSTERSET hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "clusterset", "fraction_id", MySqlDbType.Int32, false, false, false, false, null, null);
            // Unlike the explicit casts elsewhere, "as" yields null instead of throwing when the
            // connection is not a MySqlConnection.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "clusterset", "fraction_id", "fraction", "id", "FK_clusterset_fraction", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade );
        }
    }
}
