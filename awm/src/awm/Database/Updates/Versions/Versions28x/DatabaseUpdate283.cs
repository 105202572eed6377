/*
 * Update 283 moves tariff data into two new history tables. It creates
 * collectionpoint_collection_tariff and collection_tariff_price with their foreign keys, adds
 * is_basic_charge to collection_tariff, and adds email and vatin to community. MigrateData then
 * copies the old collection_tariff.amount and collectionpoint.id_tariff values into the new
 * tables. Only after that copy are amount, the collectionpoint foreign key and id_tariff dropped.
 * Moving the drops earlier would remove the data before it is read.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x;

public sealed class DatabaseUpdate283 : DatabaseUpdate
{
    public DatabaseUpdate283() : base(283) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Tabelle „collectionpoint_collection_tariff“ hinzu.");
        // Both new tables key on an id column and carry valid_from, which defaults to
        // CURRENT_TIMESTAMP for rows inserted without a date. Only the collectionpoint link table
        // has valid_until.
        MySqlSchema.CreateTable(
            connection: (MySqlConnection)connection,
            tableName: "collectionpoint_collection_tariff",
            columns: new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true, null),
                new("collectionpoint_id", MySqlDbType.Int32, true, false, null),
                new("collection_tariff_id", MySqlDbType.Int32, true, false, null),
                new("valid_from", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new("valid_until", MySqlDbType.DateTime, false, false, null)
            },
            primaryKey: "id");

        // Both foreign keys cascade, so deleting or renumbering a collectionpoint or a
        // collection_tariff removes or updates its link rows.
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "collectionpoint_collection_tariff",
            columnName: "collectionpoint_id",
            referencedTable: "collectionpoint",
            referencedColumn: "id",
            foreignKeyName: "FK_collectionpoint_collection_tariff_collectionpoint",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);

        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "collectionpoint_collection_tariff",
            columnName: "collection_tariff_id",
            referencedTable: "collection_tariff",
            referencedColumn: "id",
            foreignKeyName: "FK_collectionpoint_collection_tariff_collection_tariff",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);


        OnMessageAnnounced("Füge Tabelle „collection_tariff_price“ hinzu.");
        MySqlSchema.CreateTable(
            connection: (MySqlConnection)connection,
            tableName: "collection_tariff_price",
            columns: new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true, null),
                new("collection_tariff_id", MySqlDbType.Int32, true, false, null),
                new("waste_contractor_id", MySqlDbType.Int32, false, false, null),
                new("waste_contractor_price", MySqlDbType.Double, false, false, null),
                new("customer_price", MySqlDbType.Double, false, false, null),
                new("valid_from", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP")
            },
            primaryKey: "id");

        // Price rows are deleted together with their tariff or their waste contractor, because
        // both keys cascade.
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "collection_tariff_price",
            columnName: "collection_tariff_id",
            referencedTable: "collection_tariff",
            referencedColumn: "id",
            foreignKeyName: "FK_collection_tariff_price_collection_tariff",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);

        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "collection_tariff_price",
            columnName: "waste_contractor_id",
            referencedTable: "waste_contractor",
            referencedColumn: "id",
            foreignKeyName: "FK_collection_tariff_price_waste_contractor",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);


        OnMessageAnnounced("Füge Spalte „is_basic_charge“ zur Tabelle „collection_tariff“ hinzu.");
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "collection_tariff",
            columnName: "is_basic_charge",
            dbType: MySqlDbType.Int32,
            allowsNull: false,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: "0");

        OnMessageAnnounced("Füge Spalten zur Tabelle „community“ hinzu.");
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "community",
            columnName: "email",
            dbType: MySqlDbType.VarChar,
            allowsNull: false,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: null);
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "community",
            columnName: "vatin",
            dbType: MySqlDbType.VarChar,
            allowsNull: false,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: null);

        // MigrateData needs the new tables to exist and the old columns to still be present, which
        // is why it sits between the creates and the drops.
        MigrateData(connection);

        OnMessageAnnounced("Entferne nicht mehr benötigte Spalten");
        MySqlSchema.DropColumn(connection, "collection_tariff", "amount");
        // The foreign key on collectionpoint is dropped before id_tariff because MySQL refuses to
        // drop a column that a foreign key constraint still uses.
        MySqlSchema.DropForeignKey(connection, "collectionpoint", "FK_collectionpoint_collection_tariff");
        MySqlSchema.DropColumn(connection, "collectionpoint", "id_tariff");
    }

    /// <summary>
    /// Reads all non-null tariff amounts and collectionpoint tariff ids into memory, then writes
    /// them as new rows inside one transaction. If any insert fails, it rolls back and rethrows.
    /// </summary>
    private static void MigrateData(IDbConnection connection)
    {
        // This single command object runs both SELECTs and every INSERT, with its CommandText
        // replaced before each run.
        using (var transaction = connection.CreateCommand())
        {
            transaction.CommandText = "SELECT id, amount FROM collection_tariff WHERE amount IS NOT NULL;";
            var tariffs = new Dictionary<int, double>();
            using (var reader = transaction.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The casts require id and amount to come back as exactly int and double; a
                    // column of another CLR type would throw InvalidCastException.
                    tariffs.Add((int)reader["id"], (double)reader["amount"]);
                }
            }

            transaction.CommandText = "SELECT id, id_tariff FROM collectionpoint WHERE id_tariff IS NOT NULL;";
            var collectionpoints = new Dictionary<int, double>();
            using (var reader = transaction.ExecuteReader())
            {
                while (reader.Read())
                {
                    collectionpoints.Add((int)reader["id"], (int)reader["id_tariff"]);
                }
            }

            // If neither query returned rows, no transaction is opened and nothing is written.
            if (tariffs.Count > 0 || collectionpoints.Count > 0)
            {
                using (var command = connection.BeginTransaction())
                {
                    try
                    {
                        if (tariffs.Count > 0)
                        {
                            var stringBuilder = new StringBuilder();
                            // All tariffs go into one multi-row INSERT, and each tariff's amount
                            // is used as both waste_contractor_price and customer_price.
                            // valid_from is fixed at 0001-01-01 instead of the column's
                            // CURRENT_TIMESTAMP default. For example, tariff id 7 with amount 12.5
                            // produces a row for tariff 7 with 12.5 in both price columns.
                            string values = string.Join(",", tariffs.Select(tariff => $"({tariff.Key},{tariff.Value.ToInvariantString()},{tariff.Value.ToInvariantString()},'0001-01-01 00:00:00')"));
                            stringBuilder.Append("INSERT INTO collection_tariff_price (collection_tariff_id, waste_contractor_price, customer_price, valid_from) VALUES " + values + ";");

                            transaction.CommandText = stringBuilder.ToString();
                            transaction.ExecuteNonQuery();
                        }

                        if (collectionpoints.Count > 0)
                        {
                            // Link rows are written in batches of at most 500 per INSERT. For
                            // example, 1,200 collectionpoints run with i = 0, 500 and 1000, giving
                            // statements of 500, 500 and 200 rows.
                            for (int i = 0; i < collectionpoints.Count; i += 500)
                            {
                                var stringBuilder = new StringBuilder();
                                // valid_from gets the same fixed early date, so migrated
                                // assignments do not carry the time of the migration.
                                string values = string.Join(",", collectionpoints.Skip(i).Take(500).Select(tariff => $"({tariff.Key},{tariff.Value},'0001-01-01 00:00:00')"));
                                stringBuilder.Append("INSERT INTO collectionpoint_collection_tariff (collectionpoint_id, collection_tariff_id, valid_from) VALUES " + values + ";");

                                transaction.CommandText = stringBuilder.ToString();
                                transaction.ExecuteNonQuery();
                            }
                        }

                        // The commit happens only after every INSERT has succeeded. The catch
                        // rethrows after rolling back, so Execute stops before the drops run.
                        command.Commit();
                    }
                    catch
                    {
                        command.Rollback();
                        throw;
                    }
                }
            }

        }
    }
}
