/*
 * Adds a unique key over id_employee and date to employee_calendar_entry. It then creates the
 * branch_access_region table and ties its branch_id to branch.id with a foreign key. The table is
 * created before the key is added, because the key's source table must exist first.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x
{
    public class DatabaseUpdate236 : DatabaseUpdate
    {
        public DatabaseUpdate236() : base(236)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Füge Unique Key zur Tabelle EMPLOYEE_CALENDAR_ENTRY hinzu");
            // MySQL refuses to build this unique index while existing rows already repeat an
            // (id_employee, date) pair.
            MySqlSchema.AddUnique((MySqlConnection)connection, "employee_calendar_entry", new List<string>() { "id_employee", "date" }, "IX_UQ_id_employee_date");

            OnMessageAnnounced("Füge neue Tabelle BRANCH_ACCESS_REGION hinzu");
            List<ColumnSchema> tableColumns = new List<ColumnSchema>();
            // Columns are described here with property initializers instead of the positional
            // constructor used in the other updates. id is the auto-increment column that
            // CreateTable receives as the key column.
            tableColumns.Add(new ColumnSchema()
            {
                Name = "id",
                AutoIncrement = true,
                DataType = MySqlDbType.Int32,
                DefaultValue = null,
                NotNull = true,
                Unsigned = false
            });
            tableColumns.Add(new ColumnSchema()
            {
                Name = "branch_id",
                AutoIncrement = false,
                DataType = MySqlDbType.Int32,
                DefaultValue = null,
                NotNull = true,
                Unsigned = false
            });
            tableColumns.Add(new ColumnSchema()
            {
                Name = "region",
                AutoIncrement = false,
                DataType = MySqlDbType.Text,
                DefaultValue = null,
                NotNull = true,
                Unsigned = false
            });
            MySqlSchema.CreateTable((MySqlConnection)connection, "branch_access_region", tableColumns, "id", Engine.InnoDB);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "branch_access_region", "branch_id", "branch", "id", "FK_branch_access_region_branch");

        }
    }
}
