using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    public class DatabaseUpdate196 : DatabaseUpdate
    {
        public DatabaseUpdate196() : base(196)
        {
        }

        /// <summary>
        /// Step 196 creates waste_contractor and then bin_change_management, which references it.
        /// It then changes cluster columns, removes one system setting and drops cluster_arc.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Tabelle waste_contractor hinzufügen");
            List<ColumnSchema> columns = new List<ColumnSchema>();
            columns.Add(new ColumnSchema(@"id", MySqlDbType.Int32, /*not null*/ true, /*primary kay*/ true, /*unsigned*/ false));
            // name is not null with an empty default. Together with the unique key below, only one
            // row can hold the empty name.
            columns.Add(new ColumnSchema(@"name", MySqlDbType.VarChar, /*not null*/ true, /*primary kay*/ false, /*unsigned*/ false, /*default*/ ""));
            columns.Add(new ColumnSchema(@"external_id", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false));

            MySqlSchema.CreateTable(connection as MySqlConnection, "waste_contractor", columns);
            // The unique key makes a second contractor with the same name fail on insert.
            MySqlSchema.AddUnique(connection as MySqlConnection, "waste_contractor", "name", "UniqueName");

            OnMessageAnnounced("Neue Tabelle bin_change_management hinzufügen");
            List<ColumnSchema> columns2 = new List<ColumnSchema>();
            // Address fields come first, then bin data, then operative fields. Only street,
            // action, status and creation_date are required.
            columns2.Add(new ColumnSchema(@"id", MySqlDbType.Int32, /*not null*/ true, /*primary kay*/ true, /*unsigned*/ false));
            columns2.Add(new ColumnSchema(@"street", MySqlDbType.VarChar, /*not null*/ true, /*primary kay*/ false, /*unsigned*/ false));
            columns2.Add(new ColumnSchema(@"housenumber", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns2.Add(new ColumnSchema(@"topnumber", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns2.Add(new ColumnSchema(@"zipcode", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns2.Add(new ColumnSchema(@"city", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            // country is stored as an Int32, unlike the other address fields, which are VarChar.
            columns2.Add(new ColumnSchema(@"country", MySqlDbType.Int32, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            // Bin
            columns2.Add(new ColumnSchema(@"external_id_collectionpoint", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns2.Add(new ColumnSchema(@"volume", MySqlDbType.Int32, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns2.Add(new ColumnSchema(@"fraction", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns2.Add(new ColumnSchema(@"chipnumber", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            // Zusatzinformation externe Pri
            columns2.Add(new ColumnSchema(@"external_id_collectionvat", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns2.Add(new ColumnSchema(@"comment", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            // Operatives
            columns2.Add(new ColumnSchema(@"id_waste_contractor", MySqlDbType.Int32, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            // action and status are not null and have no default, so every insert must set both.
            columns2.Add(new ColumnSchema(@"action", MySqlDbType.Int32, /*not null*/ true, /*primary kay*/ false, /*unsigned*/ false));
            columns2.Add(new ColumnSchema(@"status", MySqlDbType.Int32, /*not null*/ true, /*primary kay*/ false, /*unsigned*/ false));
            // creation_date is filled by the server with CURRENT_TIMESTAMP() when an insert omits
            // it.
            columns2.Add(new ColumnSchema(@"creation_date", MySqlDbType.DateTime, /*not null*/ true, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"CURRENT_TIMESTAMP()"));

            // waste_contractor must already exist when the foreign key below is added, which is
            // why that table is created first.
            MySqlSchema.CreateTable(connection as MySqlConnection, "bin_change_management", columns2);

            MySqlSchema.AddForeignKey(connection as MySqlConnection, "bin_change_management", "id_waste_contractor", "waste_contractor", "id", "FK_bin_change_management_waste_contractor_id");


            OnMessageAnnounced("cluster.auto_optimization_locked");
            // The default of 0 gives every existing cluster row a defined value when the column is
            // added.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "auto_optimization_locked", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("cluster.break_time1");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "break_time1", MySqlDbType.Double, false, false, false, false, "NULL");

            OnMessageAnnounced("cluster.start_time");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "start_time", MySqlDbType.Double, false, false, false, false, "NULL");

            OnMessageAnnounced("cluster.break_duration1");
            // Renaming break_duration to break_duration1 keeps the stored values. Code that still
            // reads break_duration stops working after this step.
            MySqlSchema.Rename(connection, "cluster", "break_duration", "break_duration1", MySqlDbType.Int32, false, false, "NULL");

            OnMessageAnnounced(@"system.vat_movement_logging wird gelöscht");
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // Database Schema-Namen aus der Verbindung heraussuchen
                cmd.CommandText = string.Format("DELETE FROM {0}.system WHERE attribute = '{1}'", connection.Database, "vat_movement_logging");
                cmd.ExecuteNonQuery();
            }

            OnMessageAnnounced("DROP cluster_arc");
            // cluster_arc is removed as the last step, after everything else in this update has
            // run.
            MySqlSchema.DropTable(connection as MySqlConnection, "cluster_arc");
        }
    }
}
