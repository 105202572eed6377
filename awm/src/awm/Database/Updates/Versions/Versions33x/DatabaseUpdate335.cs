/*
 * Version 335 schema step: adds bin_service_info.description after name and renames
 * bin_change_management.external_id_src_dataset to external_id as VARCHAR(255) NULL. It then
 * rewrites road-network external ids: in arc the marker is replaced by '@osm;', in intersection
 * the whole id is cleared.
 */
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions33x
{
    public sealed class DatabaseUpdate335 : DatabaseUpdate
    {
        public DatabaseUpdate335() : base(335)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte 'bin_service_info.description' hinzufügen...");
            MySqlSchema.AddColumn(connection, connection.Database, "bin_service_info", "description", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, false, null, "AFTER name");
            
            OnMessageAnnounced("Spalte 'bin_change_management.external_id_src_dataset' umbenennen und Datentyp ändern ...");
            using IDbCommand command = connection.CreateCommand();
            // CHANGE COLUMN renames and redefines the column in one statement, keeping existing
            // values under the new name.
            command.CommandText = @"ALTER TABLE bin_change_management CHANGE COLUMN `external_id_src_dataset` `external_id` VARCHAR(255) NULL;";
            command.ExecuteNonQuery();
            
            OnMessageAnnounced("Externe IDs mit Postfix '@road-network;' in 'arc' zu '@osm;' migrieren...");
            MigrateArcRoadNetworkExternalIds(connection);
            OnMessageAnnounced("Externe IDs mit Postfix '@road-network;' aus 'intersection' entfernen...");
            RemoveIntersectionRoadNetworkExternalIds(connection);
        }

        private static void MigrateArcRoadNetworkExternalIds(IDbConnection connection)
        {
            using IDbCommand command = connection.CreateCommand();
            // REPLACE swaps every occurrence inside the id, so 'a@road-network;b' becomes
            // 'a@osm;b'; the LIKE filter limits the update to rows that contain the marker.
            command.CommandText = @"UPDATE arc
SET external_id = REPLACE(external_id, '@road-network;', '@osm;')
WHERE external_id LIKE '%@road-network;%';";
            command.ExecuteNonQuery();
        }

        private static void RemoveIntersectionRoadNetworkExternalIds(IDbConnection connection)
        {
            using IDbCommand command = connection.CreateCommand();
            // Here the entire external_id is set to NULL, not just the marker removed.
            command.CommandText = @"UPDATE intersection
SET external_id = NULL
WHERE external_id LIKE '%@road-network;%';";
            command.ExecuteNonQuery();
        }
    }
}
