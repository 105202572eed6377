/*
 * Schema update 272 adds the text column start_of_tour_message to tour, with no default value and
 * no position, after announcing the step.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions27x
{
    public class DatabaseUpdate272 : DatabaseUpdate
    {
        /// <summary>
        /// The number 272 is handed to the base class as the version this update belongs to.
        /// </summary>
        public DatabaseUpdate272() : base(272)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge die Spalte start_of_tour_message in der Tabelle tour hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "start_of_tour_message", MySqlDbType.Text, false, false, false, false, null, null);
        }
    }
}
