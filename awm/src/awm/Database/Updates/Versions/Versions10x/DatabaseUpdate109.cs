/*
 * Runs schema step 109. It adds an is_preferred column to arc, creates a staff table from a list
 * of ColumnSchema definitions, and adds chassis_number and plate columns to vehicle. Each step is
 * announced through OnMessageAnnounced before its MySqlSchema call runs on the same connection.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate109 : DatabaseUpdate
    {
        public DatabaseUpdate109() : base(109)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte IS_PREFERRED zur Tabelle ARC hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "arc", "is_preferred", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");
            
            OnMessageAnnounced("Erstelle Tabelle STAFF");
            List<ColumnSchema> columns = new List<ColumnSchema>();
            // The id column uses the six-argument ColumnSchema constructor, while every other
            // column uses the five-argument one; CreateTable below also receives "id" as a
            // separate argument.
            columns.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, true, false, null));
            columns.Add(new ColumnSchema("name", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, ""));
            columns.Add(new ColumnSchema("firstname", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, ""));
            columns.Add(new ColumnSchema("lastname", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, ""));
            // last_change passes CURRENT_TIMESTAMP as its string argument, unlike the "" and "0"
            // passed for the other columns.
            columns.Add(new ColumnSchema("last_change", MySql.Data.MySqlClient.MySqlDbType.Timestamp, false, false, "CURRENT_TIMESTAMP"));
            columns.Add(new ColumnSchema("job", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "0"));
            columns.Add(new ColumnSchema("description", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, ""));
            columns.Add(new ColumnSchema("employment", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "0"));
            // The as cast yields null when the connection is not a MySqlConnection, so this call
            // expects a MySql.Data connection; InnoDB is given as the storage engine for the new
            // table.
            MySqlSchema.CreateTable(connection as MySql.Data.MySqlClient.MySqlConnection, "staff", columns, "id", Engine.InnoDB);

            OnMessageAnnounced("Füge Spalte CHASSIS_NUMBER zur Tabelle VEHICLE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "chassis_number", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte PLATE zur Tabelle VEHICLE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "plate", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");
        }
    }
}
