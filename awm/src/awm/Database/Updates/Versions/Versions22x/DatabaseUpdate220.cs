/*
 * Schema update 220 adds an integer kind column to bin_type, creates an industry_branch table
 * whose names must be unique, and links collectionpoint to it through a new column and foreign
 * key. Each step announces a progress message first. The steps run in dependency order, so the
 * referenced table exists before anything points at it.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions22x
{
    public class DatabaseUpdate220 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Hands the number 220 to the base update class.
        /// </summary>
        public DatabaseUpdate220() : base(220)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte KIND zur Tabelle BIN_TYPE hinzu");
            // Rows that already exist in bin_type receive the default "0" in the new column.
            MySqlSchema.AddColumn(connection, connection.Database, "bin_type", "kind", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0", null);

            OnMessageAnnounced("Erstelle neue Tabelle INDUSTRY_BRANCH");

            List<ColumnSchema> colsIndustryBranch = new List<ColumnSchema>();
            colsIndustryBranch.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true));
            colsIndustryBranch.Add(new ColumnSchema("name", MySql.Data.MySqlClient.MySqlDbType.VarChar, true, false));

            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection) connection, "industry_branch", colsIndustryBranch, "id");
            // The unique key makes the database reject a second branch with a name that is already
            // used.
            MySqlSchema.AddUnique((MySql.Data.MySqlClient.MySqlConnection)connection, "industry_branch", "name", "UNIQUE_industry_branch_name");


            OnMessageAnnounced("Füge Spalte INDUSTRY_BRANCH zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "industry_branch_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "NULL", null);
            // This must follow both the table creation and the column addition, since a foreign
            // key needs the referenced table and the local column to exist. The SET_NULL action
            // also needs the column to accept NULL, which its NULL default presumes.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "collectionpoint", "industry_branch_id", "industry_branch", "id", "FK_collectionpoint_industry_branch", ForeignKeyAction.NO_ACTION, ForeignKeyAction.SET_NULL);
        }
    }
}
