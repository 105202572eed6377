/*
 * Adds two VarChar columns, zipcode and city, to the street table, each announced by its own
 * progress message before the MySqlSchema.AddColumn call.
 */
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate181 : DatabaseUpdate
    {
        /// <summary>
        /// Registers this update under number 181 through the base constructor.
        /// </summary>
        public DatabaseUpdate181()
            : base(181)
        {
        }

        /// <summary>
        /// Die Ausführung des Datenbankupdates.
        /// </summary>
        /// <param name="connection"></param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte ZIPCODE zur Tabelle STREET hinzu");
            // Both columns are added with a null default argument, unlike the string defaults
            // passed in the other updates.
            MySqlSchema.AddColumn(connection, connection.Database, "street", "zipcode", MySqlDbType.VarChar, false, false, false, false, null);
            OnMessageAnnounced("Füge Spalte CITY zur Tabelle STREET hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "street", "city", MySqlDbType.VarChar, false, false, false, false, null);
        }
    }
}
