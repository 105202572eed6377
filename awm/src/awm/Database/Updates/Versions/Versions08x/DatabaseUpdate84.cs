/*
 * Adds a Text column named description to the tour table, announcing the step first.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate84 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate84() : base(84)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //NEUE SPALTE
            OnMessageAnnounced("Spalte DESCRIPTION wird zu Tabelle TOUR hinzugefügt");
            // Uses the short AddColumn overload with only table, column name and type, passing no
            // flags or default.
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "description", MySqlDbType.Text);
        }
    }
}
