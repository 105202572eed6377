/*
 * Update 295 folds route_status into route_status_entry. It first adds is_locked to
 * collection_event and last_change to collectionpoint_tour. It then renames
 * route_status_entry.time to last_change, adds session_key and tour_id, fills both from
 * route_status, and indexes and constrains them. Finally it drops the route_status_id link and the
 * route_status table. The data steps need route_status and route_status_id to still exist, so the
 * drops come last.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions29x;

public class DatabaseUpdate295 : DatabaseUpdate
{
    public DatabaseUpdate295() : base(295) {}

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalte is_locked zur Tabelle collection_event hinzu.");
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "collection_event",
            columnName: "is_locked",
            dbType: MySqlDbType.Bit,
            false,
            false,
            true,
            false,
            defaultValue: "0");

        OnMessageAnnounced("Füge Spalte collectionpoint_tour.last_change hinzu.");
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "collectionpoint_tour",
            columnName: "last_change",
            dbType: MySqlDbType.DateTime,
            false,
            false,
            true,
            false,
            defaultValue: "CURRENT_TIMESTAMP");

        OnMessageAnnounced("Benenne Spalte route_status_entry.time in route_status_entry.last_change um…");
        // Rename receives the new type, nullability and CURRENT_TIMESTAMP default together with
        // the new name.
        MySqlSchema.Rename(
            connection,
            tableName: "route_status_entry",
            oldName: "time",
            newName: "last_change",
            newDbType: MySqlDbType.DateTime,
            newAllowsNull: true,
            newIsUnsigned: false,
            newDefaultValue: "CURRENT_TIMESTAMP");

        OnMessageAnnounced("Füge neue Spalten zu route_status_entry hinzu…");
        // session_key goes after id and tour_id goes after vehicle_id. Both are added with no
        // default value and are filled by the two updates below.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "route_status_entry",
            columnName: "session_key",
            dbType: MySqlDbType.Binary,
            false, false, true, false,
            defaultValue: null, after: "AFTER id");

        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "route_status_entry",
            columnName: "tour_id",
            dbType: MySqlDbType.Int32,
            false, false, true, false,
            defaultValue: null, after: "AFTER vehicle_id");

        OnMessageAnnounced("Migriere Daten von route_status…");
        using(var setTourIdAndCreateSessionKeyCommand = connection.CreateCommand())
        {
            // Copies each entry's tour_id from its route_status row through the inner join.
            // Entries whose route_status_id matches no route_status row are left untouched.
            setTourIdAndCreateSessionKeyCommand.CommandText = @"
                    UPDATE route_status_entry INNER JOIN route_status ON route_status_entry.route_status_id = route_status.id
                    SET route_status_entry.tour_id = route_status.tour_id
                    ";
            setTourIdAndCreateSessionKeyCommand.ExecuteNonQuery();
        }
        using(var createNewSessionKeyCommand = connection.CreateCommand())
        {
            // The CTE yields one row per route_status_id with a fresh UUID turned into binary by
            // UUID_TO_BIN. The join writes that value to every entry of the group, so all entries
            // that shared a route_status now share one session_key. For example, entries 1, 2 and
            // 3 under route_status 5 all receive the same new key, while entries under
            // route_status 6 receive a different one.
            createNewSessionKeyCommand.CommandText = @"
                    WITH route_status_new_session_key AS (
                      SELECT route_status_id, UUID_TO_BIN(UUID()) AS new_session_key
                      FROM route_status_entry
                      GROUP BY route_status_id
                    )
                    UPDATE route_status_entry INNER JOIN route_status_new_session_key USING (route_status_id) SET session_key = new_session_key
                    ";
            createNewSessionKeyCommand.ExecuteNonQuery();
        }

        OnMessageAnnounced("Erstelle Index für route_status_entry.session_key…");
        // The index is created after the keys are filled, so it is built over the final values.
        MySqlSchema.AddIndex(connection: (MySqlConnection)connection, tableName: "route_status_entry", columnName: "session_key", indexName: "INDEX_route_status_entry_session_key");

        OnMessageAnnounced("Erstelle Foreign-Key für route_status_entry.tour_id…");
        MySqlSchema.AddForeignKey(
            connection: (MySqlConnection)connection,
            tableName: "route_status_entry",
            columnName: "tour_id",
            referencedTable: "tour",
            referencedColumn: "id",
            foreignKeyName: "FK_route_status_entry_tour",
            onDelete: ForeignKeyAction.Cascade,
            onUpdate: ForeignKeyAction.Cascade);

        OnMessageAnnounced("Lösche Tabelle route_status…");
        // The foreign key must go before route_status_id, and that column before the route_status
        // table, because MySQL refuses to drop a column that a constraint still uses.
        MySqlSchema.DropForeignKey(connection, "route_status_entry", "FK__route_status_entry_route_status_id");
        MySqlSchema.DropColumn(connection, "route_status_entry", "route_status_id");
        MySqlSchema.DropTable(connection: (MySqlConnection)connection, "route_status");
    }

}
