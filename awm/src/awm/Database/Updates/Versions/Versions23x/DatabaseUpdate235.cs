/*
 * Adds an Int32 column, ignore_for_staff_planning, to the employee table in the schema named by
 * connection.Database, passing "0" as the final AddColumn argument.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x
{
    public class DatabaseUpdate235 : DatabaseUpdate
    {
        public DatabaseUpdate235() : base(235)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte zur Tabelle EMPLOYEE hinzu");
            // Unlike the other updates, this call takes the connection without casting it to
            // MySqlConnection.
            MySqlSchema.AddColumn(connection, connection.Database, "employee", "ignore_for_staff_planning", MySqlDbType.Int32, false, false, true, false, "0");
        }
    }
}
