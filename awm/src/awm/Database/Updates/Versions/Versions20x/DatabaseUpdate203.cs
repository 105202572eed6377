/*
 * Adds the VarChar columns wastecalendar_additional_shorttext and wastecalendar_additional_text to
 * tour under one progress message.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate203 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate203() : base(203)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Tabelle TOUR erweitern");
            // Both calls use the overload with three booleans and no default argument.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "wastecalendar_additional_shorttext", MySqlDbType.VarChar, false, false, false);
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "wastecalendar_additional_text", MySqlDbType.VarChar, false, false, false);
        }
    }
}
