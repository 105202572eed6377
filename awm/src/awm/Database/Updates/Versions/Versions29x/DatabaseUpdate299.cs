/*
 * Update 299 adds a VarChar column chipnumber_alternative to collection_event, placed after
 * chipnumber, with no default value.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions29x;

public sealed class DatabaseUpdate299 : DatabaseUpdate
{
    /// <summary>
    /// Passes 299 to the base class as this update's number.
    /// </summary>
    public DatabaseUpdate299() : base(299) {}

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalte „collection_event.chipnumber_alternative“ hinzu.");
        // The AFTER clause names chipnumber, so that column must already exist in
        // collection_event.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "collection_event",
            columnName: "chipnumber_alternative",
            dbType: MySqlDbType.VarChar,
            allowsNull: false,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: null,
            after: "AFTER chipnumber");
    }
}
