/*
 * Schema update 139 adds chipnumber as VarChar with an empty-string default and weight_corrected
 * as Double with default "0" to collection_event.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
    public class DatabaseUpdate139 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Passes 139 to the base class as this update's version.
        /// </summary>
        public DatabaseUpdate139() : base(139) { }

        /// <summary>
        /// Both columns go into collection_event, the table name introduced by update 136, not into
        /// weighing_event.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte CHIPNUMBER wird zur Tabelle COLLECTION_EVENT hinzugefügt");
            //Neue Spalte für die Chipnummer
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "chipnumber", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, false, "");

            OnMessageAnnounced("Spalte WEIGHT_CORRECTED wird zur Tabelle COLLECTION_EVENT hinzugefügt");
            //AWM Fehler im V135. Das Update ist auch für AWMonline. Einheitliche Bezeichnungen sind wichtig.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "weight_corrected", MySql.Data.MySqlClient.MySqlDbType.Double, false, false, false, false, "0");
        }
    }
}
