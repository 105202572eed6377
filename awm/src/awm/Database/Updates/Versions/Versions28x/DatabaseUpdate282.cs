/*
 * Update 282 adds a Text column owner_number to the bin table, placed after is_blacklisted, with
 * no default value.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x;

public sealed class DatabaseUpdate282 : DatabaseUpdate
{
    public DatabaseUpdate282() : base(282) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalte „owner_number“ zur Tabelle „bin“ hinzu.");
        // The AFTER clause names is_blacklisted, so that column must already exist in bin.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "bin",
            columnName: "owner_number",
            dbType: MySqlDbType.Text,
            allowsNull: false,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: null,
            after: "AFTER is_blacklisted");
    }

}
