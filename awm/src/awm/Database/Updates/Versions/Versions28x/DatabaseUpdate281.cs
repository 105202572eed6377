/*
 * Update 281 adds a provision_quota column to cluster, which defaults to 100 for existing rows,
 * and then adds an index on collection_event.time.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x;

public sealed class DatabaseUpdate281 : DatabaseUpdate
{
    public DatabaseUpdate281() : base(281) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalte „provision_quota“ zur Tabelle „cluster“ hinzu.");
        // Unlike the neighbouring updates, no AFTER clause is passed here.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "cluster",
            columnName: "provision_quota",
            dbType: MySqlDbType.Double,
            false,
            false,
            true,
            false,
            defaultValue: "100");

        OnMessageAnnounced("Füge Index auf Spalte time in Tabelle „collection_event“ hinzu.");
        // The column entry "time desc" builds the index in descending order of time. AddIndex
        // takes a MySqlConnection, so the cast throws InvalidCastException if any other
        // IDbConnection is passed.
        MySqlSchema.AddIndex(
            connection: (MySqlConnection)connection,
            tableName: "collection_event",
            indexName: "INDEX_collection_event_time",
            columns: new[] { "time desc" }
        );
    }

}
