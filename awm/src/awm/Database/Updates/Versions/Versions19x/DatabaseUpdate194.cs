/*
 * Applies update level 194 on the passed connection, announcing each group through
 * OnMessageAnnounced. It adds sensor_battery_max_level to bin_type and redefines
 * fill_level_max_sensor_value there. It creates cluster_bin and cluster_route_generator with
 * foreign keys to cluster and collectionvat, and adds cluster.is_template. It then redefines three
 * cluster columns as Text before dropping rhythm. Each table is created before its foreign keys,
 * and the CreateTable and AddForeignKey calls cast the connection to MySqlConnection, which throws
 * for any other connection type.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    /// <summary>
    /// Repräsentiert das automatische Datenupdate für Version 1.9.4
    /// </summary>
    public class DatabaseUpdate194 : DatabaseUpdate
    {
        /// <summary>
        /// Erstellt ein neues Datenbank-Update für Version 1.9.4
        /// </summary>
        public DatabaseUpdate194()
                : base(194)
        {
        }

        /// <summary>
        /// Führt das Update aus
        /// </summary>
        /// <param name="connection">Der unter <see cref="DatabaseUpdate.UpdateDatabase"/> übergebene Verbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("bintype.sensor_battery_max_level");
            // Both bin_type columns are doubles with a NULL default. fill_level_max_sensor_value
            // is only redefined, not added.
            MySqlSchema.AddColumn(connection, connection.Database, "bin_type", "sensor_battery_max_level", MySqlDbType.Double, defaultValue: "NULL");
            MySqlSchema.Modify(connection, "bin_type", "fill_level_max_sensor_value", MySqlDbType.Double, defaultValue: "NULL");

            OnMessageAnnounced("cluster_bin");
            var columns = new System.Collections.Generic.List<ColumnSchema>();
            // Each cluster_bin row pairs one cluster id with one bin id, so a bin can belong to
            // several clusters and a cluster can hold several bins. No unique key on the pair is
            // created here.
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            columns.Add(new ColumnSchema("cluster_id", MySqlDbType.Int32, true, false, false, null));
            columns.Add(new ColumnSchema("bin_id", MySqlDbType.Int32, true, false, false, null));
            MySqlSchema.CreateTable((MySqlConnection)connection, "cluster_bin", columns, "id", Engine.InnoDB);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster_bin", "cluster_id", "cluster", "id", "FK_cluster_bin_cluster_id", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            // bin_id references collectionvat.id, so the bins linked here are collectionvat rows.
            // Restrict on both keys blocks deleting a cluster or bin while a link row still names
            // it.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster_bin", "bin_id", "collectionvat", "id", "FK_cluster_bin_bin_id", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

            OnMessageAnnounced("cluster_route_generator");
            var routeGeneratorColumns = new System.Collections.Generic.List<ColumnSchema>();
            // The third ColumnSchema argument is true for every column except generator_start and
            // generator_end, which are the only columns set differently in this table.
            routeGeneratorColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            routeGeneratorColumns.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, null));
            routeGeneratorColumns.Add(new ColumnSchema("generator_weekday", MySqlDbType.Int32, true, false, false, null));
            routeGeneratorColumns.Add(new ColumnSchema("generator_start", MySqlDbType.DateTime, false, false, false, null));
            routeGeneratorColumns.Add(new ColumnSchema("generator_end", MySqlDbType.DateTime, false, false, false, null));
            routeGeneratorColumns.Add(new ColumnSchema("generator_interval", MySqlDbType.Int32, true, false, false, null));
            routeGeneratorColumns.Add(new ColumnSchema("cluster_id", MySqlDbType.Int32, true, false, false, null));
            routeGeneratorColumns.Add(new ColumnSchema("min_fill_level", MySqlDbType.Double, true, false, false, null));
            MySqlSchema.CreateTable((MySqlConnection)connection, "cluster_route_generator", routeGeneratorColumns, "id", Engine.InnoDB);
            // A cluster referenced by a route generator cannot be deleted while that generator row
            // exists, because both actions are Restrict.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cluster_route_generator", "cluster_id", "cluster", "id", "FK_cluster_route_generator_cluster_id", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

            OnMessageAnnounced("cluster.is_template");
            // is_template is an integer with default "0".
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "is_template", MySqlDbType.Int32, false, false, true, false, "0");

            OnMessageAnnounced("Nullable Spalten in Tabelle CLUSTER");
            // groupname, rhythm and collections_per_year are redefined as Text using only the type
            // argument, so all other Modify parameters take their defaults.
            MySqlSchema.Modify(connection, "cluster", "groupname", MySqlDbType.Text);
            MySqlSchema.Modify(connection, "cluster", "rhythm", MySqlDbType.Text);
            MySqlSchema.Modify(connection, "cluster", "collections_per_year", MySqlDbType.Text);
            // rhythm is dropped after the Modify calls, which removes its data. Code reading
            // cluster.rhythm fails from this level on.
            MySqlSchema.DropColumn(connection, "cluster", "rhythm");
        }
    }
}
