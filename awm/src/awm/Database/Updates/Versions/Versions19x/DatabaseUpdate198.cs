/*
 * Adds eight columns, each with default "NULL", to bin_change_management, a table created by
 * DatabaseUpdate196. This update therefore only works on a database where that update has already
 * run. Rows created before this update have no value in any of the new columns.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    public class DatabaseUpdate198 : DatabaseUpdate
    {
        public DatabaseUpdate198() : base(198)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalten zu Tabelle bin__change__management hinzufügen");
            // collections_per_year is Int32 here, while the column of the same name added to
            // cluster_route_generator in DatabaseUpdate195 is VarChar. Values moved between the
            // two need converting.
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "collections_per_year", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "zone", MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "due_date", MySqlDbType.DateTime, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "executor", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "filename", MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "file_path", MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "swap_chipnumber", MySqlDbType.VarChar, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_change_management", "external_id_src_dataset", MySqlDbType.Int32, false, false, false, false, "NULL");
        }
    }
}
