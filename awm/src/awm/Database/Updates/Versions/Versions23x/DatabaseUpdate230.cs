/*
 * Schema update 230 adds an integer waste_contractor_id column to dump_location, then a foreign
 * key from it to waste_contractor.id, announcing each step through OnMessageAnnounced before it
 * runs.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System.Data;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions23x
{
    public class DatabaseUpdate230 : DatabaseUpdate
    {
        public DatabaseUpdate230()
            : base(230)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge Spalte zur Tabelle dump_location hinzu");
            // The column has to exist before the foreign key in the next step can be declared on
            // it; its default is passed as the text NULL.
            MySqlSchema.AddColumn((MySqlConnection)connection, connection.Database, "dump_location", "waste_contractor_id", MySqlDbType.Int32, false, false, false, false, "NULL", null);

            this.OnMessageAnnounced("Füge in Tabelle dump_location Foreign Key hinzu");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "dump_location", "waste_contractor_id", "waste_contractor", "id", "FK_dump_location_waste_contractor_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
        }
    }
}
