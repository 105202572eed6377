/*
 * Adds a DateTime column effective_date to clusterset after announcing the step.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions20x
{
    public class DatabaseUpdate201 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate201() : base(201)
        {
        }

        protected override void Execute(System.Data.IDbConnection connection)
        {
            //DateTime Spalte effective_date in Clusterset hinzufügen
            OnMessageAnnounced("Füge Spalte EFFECTIVE_DATE zur Tabelle CLUSTERSET hinzu");
            // The default clause is the text NULL, so existing clustersets get no effective date.
            MySqlSchema.AddColumn(connection, connection.Database, "clusterset", "effective_date", MySqlDbType.DateTime, false, false, false, false, "NULL");
        }
    }
}
