/*
 * Schema update 286 adds parent_fraction_id to fraction with a self-referencing foreign key. It
 * also adds contamination_score and contamination_score_time to collection_event.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions28x
{
    public sealed class DatabaseUpdate286 : DatabaseUpdate
    {
        public DatabaseUpdate286() : base(286)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge Spalte „fraction.parent_fraction_id“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "fraction", "parent_fraction_id", MySqlDbType.Int32, false, false, false, false, null, null);
            // The key points from fraction back to fraction.id, so a fraction can name another
            // fraction as its parent. It can only be added after the column exists, and SetNull
            // needs that column to allow NULL.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "fraction", "parent_fraction_id", "fraction", "id", "FK_fraction_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            this.OnMessageAnnounced("Füge Spalte „collection_event.contamination_score“ hinzu.");
            // contamination_score is a double; the time it refers to goes into a separate DateTime
            // column added next.
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "contamination_score", MySqlDbType.Double, true, false, false, false, null, null);
           
            this.OnMessageAnnounced("Füge Spalte „collection_event.contamination_score_time“ hinzu.");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "contamination_score_time", MySqlDbType.DateTime, false, false, false, false, null, null);
        }
    }
}
