/*
 * Update 284 creates the complaint_result lookup table, adds a complaint_result_id column to
 * complaint after complaint_category_id, and links that column to complaint_result with a foreign
 * key.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x;

public sealed class DatabaseUpdate284 : DatabaseUpdate
{
    public DatabaseUpdate284() : base(284) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Tabelle „complaint_result“ hinzu.");
        // The table must exist before the foreign key below is added, because the key references
        // complaint_result.id.
        MySqlSchema.CreateTable(
            connection: (MySqlConnection)connection,
            tableName: "complaint_result",
            columns: new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true, true, null),
                new("name", MySqlDbType.VarChar, true, false, null)
            },
            primaryKey: "id");

        OnMessageAnnounced("Füge Spalte „complaint.complaint_result_id“ hinzu.");
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "complaint",
            columnName: "complaint_result_id",
            dbType: MySqlDbType.Int32,
            true,
            false,
            false,
            false,
            defaultValue: null,
            after: "AFTER complaint_category_id");
        // With Restrict on both actions, a complaint_result row that a complaint still references
        // can be neither deleted nor given a new id.
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "complaint",
            columnName: "complaint_result_id",
            referencedTable: "complaint_result",
            referencedColumn: "id",
            foreignKeyName: "FK_complaint_complaint_result",
            onDelete: ForeignKeyAction.Restrict,
            onUpdate: ForeignKeyAction.Restrict);
    }
}
