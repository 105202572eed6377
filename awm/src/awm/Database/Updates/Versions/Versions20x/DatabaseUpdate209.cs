/*
 * Adds an Int32 column is_deleted with default 0 to staff_planning_tour_entry, announcing the step
 * first.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate209 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate209() : base(209)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Füge neue Spalte IS_DELETED zur Tabelle STAFF_PLANNING_TOUR_ENTRY hinzu");
            // Default 0 gives every existing entry the value 0 once the column is added.
            MySqlSchema.AddColumn(connection, connection.Database, "staff_planning_tour_entry", "is_deleted", MySqlDbType.Int32, false, false, true, false, "0");
        }
    }
}
