/*
 * Update 293 adds external_id and last_change columns to collection_exception and drops
 * ignore_for_synchronisation from tour.
 */
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions29x;

public class DatabaseUpdate293 : DatabaseUpdate
{
    public DatabaseUpdate293() : base(293) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalte external_id zur Tabelle collection_exception hinzu.");
        // MySqlSchema is written with its full namespace because this file has no using directive
        // for Zalnetec.Library.Database.MySql.
        Zalnetec.Library.Database.MySql.MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "collection_exception",
            columnName: "external_id",
            dbType: MySqlDbType.VarChar);

        OnMessageAnnounced("Füge Spalte last_change zur Tabelle collection_exception hinzu.");
        // last_change defaults to CURRENT_TIMESTAMP, so rows without an explicit value get the
        // current time.
        Zalnetec.Library.Database.MySql.MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "collection_exception",
            columnName: "last_change",
            dbType: MySqlDbType.DateTime,
            allowsNull: false,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: "CURRENT_TIMESTAMP");

        OnMessageAnnounced("Lösche Spalte ignore_for_synchronisation aus der tour-Tabelle");
        // Dropping the column deletes its stored values, which are not copied anywhere first.
        Zalnetec.Library.Database.MySql.MySqlSchema.DropColumn(connection, "tour", "ignore_for_synchronisation");
    }
}
