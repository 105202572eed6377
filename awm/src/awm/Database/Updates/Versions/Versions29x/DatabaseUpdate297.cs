/*
 * Update 297 creates collection_event_picture, which holds images per collection event, and
 * collection_event_detected_fraction, which holds a percentage per fraction for a collection
 * event. Both tables cascade with their collection_event. The fraction table also gets a SetNull
 * key to fraction, a unique pair of collection_event_id and fraction_id, and a check that
 * percentage lies between 0 and 1.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions29x;

public sealed class DatabaseUpdate297 : DatabaseUpdate
{
    public DatabaseUpdate297() : base(297) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Erstelle Tabelle „collection_event_picture.“");
        // image is a LongBlob, so the picture bytes are stored in the row itself.
        MySqlSchema.CreateTable(
            connection: (MySqlConnection)connection,
            tableName: "collection_event_picture",
            columns: new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true, null),
                new("collection_event_id", MySqlDbType.Int32, true, false, null),
                new("image", MySqlDbType.LongBlob, true, false, null),
                new("last_change", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP")
            },
            primaryKey: "id");

        // Deleting a collection event also deletes its pictures.
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "collection_event_picture", columnName: "collection_event_id",
            referencedTable: "collection_event",
            referencedColumn: "id",
            foreignKeyName: "FK_collection_event_picture_collection_event",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);

        OnMessageAnnounced("Erstelle Tabelle „collection_event_detected_fraction.“");
        MySqlSchema.CreateTable(
            connection: (MySqlConnection)connection,
            tableName: "collection_event_detected_fraction",
            columns: new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true, null),
                new("collection_event_id", MySqlDbType.Int32, true, false, null),
                new("fraction_id", MySqlDbType.Int32, false, false, null),
                new("percentage", MySqlDbType.Double, true, false, true, null),
                new("last_change", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP")
            },
            primaryKey: "id");
        
        // Deleting a collection event also removes its detected fractions.
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "collection_event_detected_fraction", columnName: "collection_event_id",
            referencedTable: "collection_event",
            referencedColumn: "id",
            foreignKeyName: "FK_collection_event_detected_fraction_collection_event",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);

        // SetNull needs a nullable fraction_id. The column is therefore created without the
        // required flag that the other ids carry.
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "collection_event_detected_fraction",
            columnName: "fraction_id",
            referencedTable: "fraction",
            referencedColumn: "id",
            foreignKeyName: "FK_collection_event_detected_fraction_fraction",
            onDelete: ForeignKeyAction.SetNull,
            onUpdate: ForeignKeyAction.SetNull);

        // The unique pair stops a collection event from listing the same fraction twice. MySQL
        // treats NULLs as distinct in unique indexes, so rows whose fraction_id the key above has
        // set to NULL do not collide.
        MySqlSchema.AddUnique(
            connection: (MySqlConnection)connection,
            tableName: "collection_event_detected_fraction",
            columns: new List<string> { "collection_event_id", "fraction_id" },
            indexName: "UNIQUE_collection_event_id_fraction_id");

        // The check constraint is added last, once the table and its keys exist.
        AddCheckConstraintForPercentage(connection);
    }

    /// <summary>
    /// Runs one ALTER TABLE that adds CHK_Percentage, after which MySQL rejects any percentage
    /// below 0 or above 1; for example, 0.25 passes and 25 fails. On failure it rolls back and
    /// rethrows, so the update stops.
    /// </summary>
    private static void AddCheckConstraintForPercentage(IDbConnection connection)
    {
        using (var command = connection.CreateCommand())
        {
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    command.CommandText = @"ALTER TABLE collection_event_detected_fraction ADD CONSTRAINT CHK_Percentage CHECK (percentage >= 0 and percentage <= 1)";
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }
    }
}
