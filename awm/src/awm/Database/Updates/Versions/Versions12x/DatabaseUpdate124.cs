/*
 * Adds three columns in the connection's current database: tour.start_date as DateTime with "NULL"
 * as the last argument, fraction.color as Int32 with "0", and fraction.shortname as VarChar with
 * the empty string. The three calls do not depend on each other.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate124 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate124() : base(124)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte START_DATE zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "start_date", MySqlDbType.DateTime, false, false, false, false, "NULL");

            OnMessageAnnounced("Füge Spalte COLOR zur Tabelle FRACTION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "color", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte SHORTNAME zur Tabelle FRACTION hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "shortname", MySqlDbType.VarChar, false, false, false, false, "");
        }
    }
}
