/*
 * Update 280 adds columns to three existing tables, bin_change_management, bin and cluster, in
 * that order. Each group is announced with OnMessageAnnounced before MySqlSchema.AddColumn runs
 * against the database the connection is open on. The bin_change_management columns chain their
 * placement: processed_longitude goes after processed_latitude, and completion_flags goes after
 * processed_longitude. These three calls must therefore stay in this order.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x;

public sealed class DatabaseUpdate280 : DatabaseUpdate
{
    /// <summary>
    /// Passes 280 to the base class as this update's number.
    /// </summary>
    public DatabaseUpdate280() : base(280) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalten zur Tabelle „bin_change_management“ hinzu.");
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "bin_change_management",
            columnName: "processed_latitude",
            dbType: MySqlDbType.Double,
            after: "AFTER processed_date");
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "bin_change_management",
            columnName: "processed_longitude",
            dbType: MySqlDbType.Double,
            after: "AFTER processed_latitude");
        // completion_flags uses the overload with four positional flags and a default of "0", so
        // existing rows start with the value 0.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "bin_change_management",
            columnName: "completion_flags",
            dbType: MySqlDbType.Int32,
            false,
            false,
            true,
            false,
            defaultValue: "0",
            after: "AFTER processed_longitude");

        OnMessageAnnounced("Füge Spalte alternative_servicetime zur Tabelle „bin“ hinzu.");
        // alternative_servicetime is placed after servicetime and is not nullable, so existing bin
        // rows receive the default 0.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "bin",
            columnName: "alternative_servicetime",
            dbType: MySqlDbType.Double,
            allowsNull: false,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: "0",
            after: "AFTER servicetime");

        OnMessageAnnounced("Füge Spalte use_bin_alternative_servicetime zur Tabelle cluster hinzu");
        // This cluster column also defaults to 0, and its AFTER placement needs
        // use_bin_servicetime to exist already.
        MySqlSchema.AddColumn(
            connection,
            connection.Database,
            tableName: "cluster",
            columnName: "use_bin_alternative_servicetime",
            dbType: MySqlDbType.Int32,
            allowsNull: false,
            isUnsigned: false,
            isAutoInc: false,
            defaultValue: "0",
            after: "AFTER use_bin_servicetime");
    }

}
