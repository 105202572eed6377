/*
 * Adds three indexes. A waypoint index on (meta_tag, id_tracking) is created only if no index with
 * that name exists yet, while indexes on collectionpoint (is_deleted, name, id) and bin
 * (is_deleted, current_collectionpoint_id) are created unconditionally. CreateMissingWaypointIndex
 * runs first and makes its decision with a SHOW INDEXES query before calling the shared AddIndex
 * helper.
 */
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.1.4 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate314 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate314() : base(314)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            CreateMissingWaypointIndex(connection);

            // #36962 Erstelle Index für "collectionpoint"
            OnMessageAnnounced("Erstelle Index für „collectionpoint (is_deleted, name, id)“");
            // Unlike the waypoint index, this index and the bin index below are created without an
            // existence check.
            MySqlSchema.AddIndex((MySqlConnection)connection, "collectionpoint", "INDEX_collectionpoint_is_deleted_name_id", IndexType.Index, false,
                "is_deleted", "name", "id");

            // #36877 Erstelle Index für "bin"
            OnMessageAnnounced("Erstelle Index für bin (is_deleted, current_collectionpoint_id)");
            MySqlSchema.AddIndex((MySqlConnection)connection, "bin", "INDEX_bin_is_deleted_current_collectionpoint_id", IndexType.Index, false,
                "is_deleted", "current_collectionpoint_id");
        }

        private void CreateMissingWaypointIndex(IDbConnection connection)
        {
            OnMessageAnnounced("Prüfen, ob der Index INDEX_waypoint_meta_tag_id_tracking bereits erstellt wurde.");
            var command = connection.CreateCommand();
            // SHOW INDEXES returns one row per indexed column, so a two-column index gives two
            // rows; reading just the first is enough to know the name exists.
            command.CommandText = "SHOW INDEXES FROM waypoint WHERE Key_name = 'INDEX_waypoint_meta_tag_id_tracking';";
            bool indexExists = false;
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    indexExists = true;
                }
            }

            // The check matches on the name only, so an index already called
            // INDEX_waypoint_meta_tag_id_tracking is left as it is, even if its columns differ.
            if (!indexExists)
            {
                // Erstellen Sie den Index für "waypoint"
                OnMessageAnnounced("Erstelle Index für „waypoint (meta_tag, id_tracking)“");
                MySqlSchema.AddIndex((MySqlConnection)connection, "waypoint", "INDEX_waypoint_meta_tag_id_tracking", IndexType.Index, false,
                    "meta_tag", "id_tracking");
            }
        }

        #endregion
    }
}
