/*
 * Update 285 adds an external_id Text column to bulky_waste_zone and creates the
 * bulky_waste_article table, whose name column is then made unique.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x;

public sealed class DatabaseUpdate285 : DatabaseUpdate
{
    public DatabaseUpdate285() : base(285) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalte „bulky_waste_zone.external_id“ hinzu.");
        // Only table, column and type are passed; every other column setting is left to this
        // overload of AddColumn.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "bulky_waste_zone",
            columnName: "external_id",
            dbType: MySqlDbType.Text);

        OnMessageAnnounced("Füge Tabelle „bulky_waste_article“ hinzu.");
        // volume, weight and costs default to 0 and is_enabled defaults to 1, so rows inserted
        // without these values get those numbers.
        MySqlSchema.CreateTable(
            connection: (MySqlConnection)connection,
            tableName: "bulky_waste_article",
            columns: new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true, true, null),
                new("last_change", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new("name", MySqlDbType.VarChar, true, false, null),
                new("volume", MySqlDbType.Double, true, false, true, 0),
                new("weight", MySqlDbType.Double, true, false, true, 0),
                new("costs", MySqlDbType.Double, true, false, true, 0),
                new("is_enabled", MySqlDbType.Int16, true, false, true, 1)
            },
            primaryKey: "id");
        // The unique index on name rejects a second article with the same name; it can only be
        // added once the table exists.
        MySqlSchema.AddUnique(connection: (MySqlConnection)connection, tableName: "bulky_waste_article", columnName: "name", indexName: "UNIQUE_bulky_waste_article_name");
    }
}
