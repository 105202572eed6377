/*
 * Extends tour with a successor_tour_id column that defaults to NULL and is tied by a foreign key
 * back onto tour itself. It also adds the Int32 columns begin_time and end_time, both defaulting
 * to NULL.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate205 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate205() : base(205)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            OnMessageAnnounced("Füge SUCCESSOR_TOUR_ID zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "successor_tour_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // The column added above must exist before this self-referencing key; the hard cast
            // throws InvalidCastException for a connection that is not a MySqlConnection.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "successor_tour_id", "tour", "id", "FK_successor_tour", ForeignKeyAction.noAction, ForeignKeyAction.cascade);


            OnMessageAnnounced("Füge Spalten für Einsatzzeiten bei Tour hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "begin_time", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "end_time", MySqlDbType.Int32, false, false, false, false, "NULL");
        }
    }
}
