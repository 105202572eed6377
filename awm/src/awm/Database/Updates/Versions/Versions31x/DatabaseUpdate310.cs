/*
 * Adds one to collection_event.scale_type on every row with a positive id, announcing the step
 * through OnMessageAnnounced before running a single UPDATE.
 */
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    public sealed class DatabaseUpdate310 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate310()
            : base(310)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("collection_event.scale_type um 1 erhöhen");
            IncreaseCollectionEventScaleTypeValue(connection);
        }

        private void IncreaseCollectionEventScaleTypeValue(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                // Running this twice shifts a value of 2 to 4 rather than 3. The id > 0 condition
                // gives the UPDATE a key filter.
                command.CommandText = "UPDATE collection_event SET scale_type = scale_type + 1 WHERE id > 0;";
                command.ExecuteNonQuery();
            }
        }
    }
}
