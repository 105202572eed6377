/*
 * Adds two columns to vehicle_history, type as Int32 and comment as Text, announcing a progress
 * message before each AddColumn call.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate83 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate83() : base(83)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //NEUE SPALTE
            OnMessageAnnounced("Spalte TYPE wird zu Tabelle VEHICLE_HISTORY hinzugefügt");
            // With default 0, rows already in vehicle_history get 0 as their type.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "type", MySqlDbType.Int32, false, false, false, false, "0");
            
            //NEUE SPALTE
            OnMessageAnnounced("Spalte COMMENT wird zu Tabelle VEHICLE_HISTORY hinzugefügt");
            // comment passes the text NULL as its default clause rather than a C# null.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "comment", MySqlDbType.Text, false, false, false, false, "NULL");
        }
    }
}
