using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    /// <summary>
    /// Datenbank-Update von Version 16 auf 16
    /// </summary>
    public class DatabaseUpdate163 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Erzeugt ein neues 
        /// <see cref="DatabaseUpdate163"/>.
        /// </summary>
        public DatabaseUpdate163()
            : base(163)
        { }

        /// <summary>
        /// Update der Datenbank
        /// </summary>
        /// <param name="connection">Interface to MySQL-datbase</param>
        protected override void Execute(System.Data.IDbConnection connection)
        {
            // update tour table
            OnMessageAnnounced("Füge Spalte TOUR_REF zur Tabelle TOUR hinzu");
            // Unlike the other added columns, this one passes null as its default instead of an
            // empty string or "0".
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "tour_ref", MySqlDbType.VarChar, false, false, false, false, null);
        }
    }

}
