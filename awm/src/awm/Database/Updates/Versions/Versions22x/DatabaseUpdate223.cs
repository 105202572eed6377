/*
 * Adds fifteen columns and a foreign key to weighing_event and two columns to dump_location, all
 * through MySqlSchema calls in the schema named by connection.Database. Progress is reported
 * through OnMessageAnnounced before each group. The foreign key step relies on the
 * id_waste_contractor column that is added earlier in the same method.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Extensions;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions22x;

public class DatabaseUpdate223 : DatabaseUpdate
{
    public DatabaseUpdate223() : base(223)
    {
    }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Füge Spalten zur Tabelle WEIGHING_EVENT hinzu ");
        // The final argument varies between columns. It is C# null here and for most VarChar
        // columns, but the string "NULL" for filename and file_path, so MySqlSchema receives two
        // different values.
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "useraccount", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "filename", MySqlDbType.VarChar, false, false, false, false, "NULL");
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "file_path", MySqlDbType.Text, false, false, false, false, "NULL");
        // created_date is the only column in this update with the third boolean set and with
        // "CURRENT_TIMESTAMP" as its final argument.
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "created_date", MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP");
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "id_waste_contractor", MySqlDbType.Int32, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "hand_over_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "hand_over_std_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "hand_over_anl_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "take_over_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "take_over_std_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "take_over_anl_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "transporter_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "data_creator_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "data_creator_std_gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "data_creator_anl_gln", MySqlDbType.VarChar, false, false, false, false, null);
        OnMessageAnnounced("Füge Foreign Key zur Tabelle WEIGHING_EVENT hinzu ");
        // The cast requires the connection to be a MySqlConnection, or it throws
        // InvalidCastException. The key links id_waste_contractor to waste_contractor.id, so it
        // must come after the AddColumn call above that creates that column.
        MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "id_waste_contractor", "waste_contractor", "id", "FK_WEIGHING_EVENT_WASTE_CONTRACTOR_ID", ForeignKeyAction.Restrict, ForeignKeyAction.SetNull);

        OnMessageAnnounced("Füge Spalten zur Tabelle DUMP_LOCATION hinzu ");
        // dump_location's columns get the same null final argument as the GLN columns of
        // weighing_event.
        MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "gln", MySqlDbType.VarChar, false, false, false, false, null);
        MySqlSchema.AddColumn(connection, connection.Database, "dump_location", "std_gln", MySqlDbType.VarChar, false, false, false, false, null);
    }
}
