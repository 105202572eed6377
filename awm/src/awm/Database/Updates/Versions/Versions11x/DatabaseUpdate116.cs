/*
 * Update 116 creates a branch table with an id and a name. It then adds a 64-bit integer column
 * named branches to tour, device, vehicle and pointroute. None of the new columns gets a foreign
 * key to branch, so nothing in the database ties a branches value to a branch row.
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
    public class DatabaseUpdate116 : DatabaseUpdate
    {
        public DatabaseUpdate116() : base(116) 
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue Tabelle BRANCH");
            List<ColumnSchema> branchCols = new List<ColumnSchema>();
            branchCols.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            branchCols.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, ""));
            MySqlSchema.CreateTable(connection as MySqlConnection, "branch", branchCols, "id");

            OnMessageAnnounced("Füge Spalte BRANCHES zur Tabelle TOUR hinzu");
            // All four branches columns are Int64 with true as the first flag and "0" as the last
            // argument, unlike the Int32 columns of the earlier updates, which pass false there.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "branches", MySqlDbType.Int64, true, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte BRANCHES zur Tabelle DEVICE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "device", "branches", MySqlDbType.Int64, true, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte BRANCHES zur Tabelle VEHICLE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "branches", MySqlDbType.Int64, true, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte BRANCHES zur Tabelle POINTROUTE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "pointroute", "branches", MySqlDbType.Int64, true, false, false, false, "0");
        }
    }
}
