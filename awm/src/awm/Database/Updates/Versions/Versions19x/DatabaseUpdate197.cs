/*
 * Extends cluster_route_generator with two Int16 flags that default to 1 and with three location
 * references. id_begin and id_end point to vehicle_location, and id_dump points to dump_location.
 * The update then adds a bin_ids text column to collectionpoint_tour and an integer type column,
 * defaulting to 0, to tour. Each reference column is added immediately before its foreign key,
 * because the constraint needs the column to exist.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    public class DatabaseUpdate197 : DatabaseUpdate
    {
        public DatabaseUpdate197() : base(197)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalten zu Tabelle cluster__route__generator hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster_route_generator", "refresh_tour_sequences", MySqlDbType.Int16, false, false, true, false, "1");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster_route_generator", "generate_route_to_navigate", MySqlDbType.Int16, false, false, true, false, "1");
            // This AddColumn overload is given no default argument, unlike the two calls above it.
            MySqlSchema.AddColumn(connection, connection.Database, "cluster_route_generator", "id_begin", MySqlDbType.Int32, false, false, true);
            // id_begin and id_end both reference vehicle_location.id, so the two constraints
            // differ only in their names, which MySQL requires to be distinct within the schema.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "cluster_route_generator", "id_begin", "vehicle_location", "id", "FK_cluster_route_generator_start_location");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster_route_generator", "id_end", MySqlDbType.Int32, false, false, true);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "cluster_route_generator", "id_end", "vehicle_location", "id", "FK_cluster_route_generator_end_location");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster_route_generator", "id_dump", MySqlDbType.Int32, false, false, true);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "cluster_route_generator", "id_dump", "dump_location", "id", "FK_cluster_route_generator_dump_location");

            OnMessageAnnounced("Neue Spalte bin_ids zu Tabelle collectionpoint__tour hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "bin_ids", MySqlDbType.Text, false, false, false, false, "NULL");

            OnMessageAnnounced("Neue Spalte type zu Tabelle tour hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "type", MySqlDbType.Int32, false, false, true, false, "0");
            
        }
    }
}
