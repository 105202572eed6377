/*
 * Adds a Text column external_id to collection_event in the connection's current schema, after
 * announcing the step.
 */
using Zalnetec.Library.Database.MySql;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    public sealed class DatabaseUpdate313 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate313()
            : base(313)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte collection_event.external_id hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "external_id", MySql.Data.MySqlClient.MySqlDbType.Text);
        }
    }
}
