/*
 * Update 296 indexes route_status_entry.last_change and creates the bin_customer table. That table
 * links bins to customers over a validity period, with cascading foreign keys to bin and customer.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions29x;

public sealed class DatabaseUpdate296 : DatabaseUpdate
{
    public DatabaseUpdate296() : base(296) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Erstelle Index für route_status_entry.last_change…");
        // The index on last_change lets queries filter or sort entries by that column without
        // scanning the whole table.
        MySqlSchema.AddIndex(connection: (MySqlConnection)connection, tableName: "route_status_entry", columnName: "last_change", indexName: "INDEX_route_status_entry_last_change");

        OnMessageAnnounced("Erstelle Tabelle „bin_customer.“");
        // valid_from defaults to (CURRENT_DATE). The parentheses are needed because MySQL accepts
        // expressions other than CURRENT_TIMESTAMP as column defaults only when they are
        // parenthesised. The stored value is midnight of the insert date.
        MySqlSchema.CreateTable(
            connection: (MySqlConnection)connection,
            tableName: "bin_customer",
            columns: new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true, null),
                new("bin_id", MySqlDbType.Int32, true, false, null),
                new("customer_id", MySqlDbType.Int32, true, false, null),
                new("valid_from", MySqlDbType.DateTime, true, false, "(CURRENT_DATE)"),
                new("valid_until", MySqlDbType.DateTime, false, false, null)
            },
            primaryKey: "id");

        // Both keys cascade, so deleting a bin or a customer also deletes its bin_customer rows,
        // and id changes propagate to them.
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "bin_customer", columnName: "bin_id",
            referencedTable: "bin",
            referencedColumn: "id",
            foreignKeyName: "FK_bin_customer_bin",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);

        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "bin_customer", columnName: "customer_id",
            referencedTable: "customer",
            referencedColumn: "id",
            foreignKeyName: "FK_bin_customer_customer",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);
    }
}
