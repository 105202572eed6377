/*
 * Adds an Int32 column color to the vehicle table after announcing the step.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;

namespace zalnetec.awm.Database.Updates.Versions.Versions08x
{
    public class DatabaseUpdate85 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate85() : base(85)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //Farbspalte zu VEHICLE hinzugefügt
            OnMessageAnnounced("Füge Spalte COLOR zu Tabelle VEHICLE hinzu");
            // Default 0 gives every existing vehicle the color value 0 once the column is added.
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "color", MySqlDbType.Int32, false, false, false, false, "0");
        }
    }
}
