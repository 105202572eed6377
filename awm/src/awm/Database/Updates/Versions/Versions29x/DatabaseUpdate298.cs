/*
 * Update 298 adds a nullable customer_id column to bin_change_management, placed after
 * owner_number, and ties it to customer.id with a foreign key.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions29x;

public sealed class DatabaseUpdate298 : DatabaseUpdate
{
    public DatabaseUpdate298() : base(298) {}

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalte „bin_change_management.customer_id“ hinzu.");
        // The AFTER clause requires an owner_number column to exist in bin_change_management.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "bin_change_management",
            columnName: "customer_id",
            dbType: MySqlDbType.Int32,
            allowsNull: true,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: null,
            after: "AFTER owner_number");
        
        // Deleting a customer deletes its bin_change_management rows, while changing a customer's
        // id sets customer_id to NULL, which the nullable column allows.
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "bin_change_management",
            columnName: "customer_id",
            referencedTable: "customer",
            referencedColumn: "id",
            foreignKeyName: "FK_bin_change_management_customer_id",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.SetNull);
    }
}
