/*
 * Schema update 247 moves the schema from collectionvat naming to bin naming. It renames three
 * tables, drops collection_season, and renames columns in cluster, bin_movement,
 * bin_change_management and collection_event. It replaces their foreign keys with ones under the
 * new names and creates bin_service_info. The order matters because later steps refer to tables
 * and columns by the names given earlier, for example bin_movement and bin. Each group of steps is
 * announced through OnMessageAnnounced before it runs.
 */
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    public class DatabaseUpdate247 : DatabaseUpdate
    {
        public DatabaseUpdate247()
            : base(247)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Benenne COLLECTIONVAT in BIN um");
            // The table renames come first because every later step addresses bin, bin_movement
            // and bin_depot by their new names, including the foreign keys that point at bin and
            // bin_depot.
            MySqlSchema.Rename(connection, "collectionvat", "bin");

            this.OnMessageAnnounced("Benenne VAT_MOVEMENT in BIN_MOVEMENT um");
            MySqlSchema.Rename(connection, "vat_movement", "bin_movement");

            this.OnMessageAnnounced("Benenne COLLECTIONVATDEPOT in BIN_DEPOT um");
            MySqlSchema.Rename(connection, "collectionvatdepot", "bin_depot");         

            this.OnMessageAnnounced("Lösche Tabelle COLLECTION_SEASON");
            MySqlSchema.DropTable((MySqlConnection)connection, "collection_season");

            this.OnMessageAnnounced("Benenne CLUSTER.USE_COLLECTIONVAT_SERVICETIME um");
            // Each column rename passes a type and a default along with the new name: the two
            // cluster columns get Int32 with default 0, while the id columns below pass null as
            // their default.
            MySqlSchema.Rename(connection, "cluster", "use_collectionvat_servicetime", "use_bin_servicetime", MySqlDbType.Int32, false, false, "0");

            this.OnMessageAnnounced("Benenne CLUSTER.USE_COLLECTIONVAT_COLLECTIONTIME um");
            MySqlSchema.Rename(connection, "cluster", "use_collectionvat_collectiontime", "use_bin_collectiontime", MySqlDbType.Int32, false, false, "0");

            this.OnMessageAnnounced("Benenne Spalten in BIN_MOVEMENT um");
            // The bin_movement columns are renamed before its foreign keys are rebuilt, because
            // the new keys are declared on old_/new_collectionpoint_id and old_/new_bin_depot_id.
            MySqlSchema.Rename(connection, "bin_movement", "id_old_collectionvatdepot", "old_bin_depot_id", MySqlDbType.Int32, false, false, null);
            MySqlSchema.Rename(connection, "bin_movement", "id_new_collectionvatdepot", "new_bin_depot_id", MySqlDbType.Int32, false, false, null);
            MySqlSchema.Rename(connection, "bin_movement", "id_old_collectionpoint", "old_collectionpoint_id", MySqlDbType.Int32, false, false, null);
            MySqlSchema.Rename(connection, "bin_movement", "id_new_collectionpoint", "new_collectionpoint_id", MySqlDbType.Int32, false, false, null);
            MySqlSchema.Rename(connection, "bin_movement", "id_collectionvat", "bin_id", MySqlDbType.Int32, true, false, null);
            MySqlSchema.Rename(connection, "bin_movement", "id_movement", "movement_id", MySqlDbType.Int32, true, false, null);

            // Each key named after vat_movement is dropped and a key under a bin_movement name is
            // added; every added key here passes NoAction and then Cascade as its two actions.
            MySqlSchema.DropForeignKey(connection, "bin_movement", "FK_vat_movement_id_new_collectionvatdepot");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_movement", "new_collectionpoint_id", "collectionpoint", "id", "FK_bin_movement_new_cp", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.DropForeignKey(connection, "bin_movement", "FK_vat_movement_id_old_collectionvatdepot");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_movement", "old_collectionpoint_id", "collectionpoint", "id", "FK_bin_movement_old_cp", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);


            MySqlSchema.DropForeignKey(connection, "bin_movement", "FK_vat_movement_id_new_collectionvatdepot");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_movement", "new_bin_depot_id", "bin_depot", "id", "FK_bin_movement_new_depot_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            MySqlSchema.DropForeignKey(connection, "bin_movement", "FK_vat_movement_id_old_collectionvatdepot");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "bin_movement", "old_bin_depot_id", "bin_depot", "id", "FK_bin_movement_old_depot_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);


            this.OnMessageAnnounced("Benenne Spalten in BIN_CHANGE_MANAGEMENT um");
            MySqlSchema.Rename(connection, "bin_change_management", "external_id_collectionvat", "external_id_bin", MySqlDbType.VarChar, false, false, null);

            this.OnMessageAnnounced("Benenne Spalten in COLLECTION_EVENT um");
            // collection_event.bin_id is renamed before its key is replaced, and the new key
            // references bin, which exists under that name only after the table rename at the
            // start of this method.
            MySqlSchema.Rename(connection, "collection_event", "id_collectionvat", "bin_id", MySqlDbType.Int32, false, false, null);
            MySqlSchema.DropForeignKey(connection, "collection_event", "FK_collectionevent_id_collectionvat");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_event", "bin_id", "bin", "id", "FK_collection_event_bin_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);

            this.OnMessageAnnounced("Erstelle neue Tabelle BIN_SERVICE_INFO");
            // bin_service_info is described as a list of ColumnSchema entries in column order; id
            // is passed with both flags true and is also named as the key column in CreateTable.
            var columns = new List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            columns.Add(new ColumnSchema("name", MySqlDbType.VarChar, false, false));
            columns.Add(new ColumnSchema("sequence", MySqlDbType.Int32, false, false));
            columns.Add(new ColumnSchema("bin_id", MySqlDbType.Int32, true, false));
            columns.Add(new ColumnSchema("service_type", MySqlDbType.Int32, true, false, 0));
            columns.Add(new ColumnSchema("weekday", MySqlDbType.Int32, false, false));
            columns.Add(new ColumnSchema("collections_per_year", MySqlDbType.Int32, true, false, 0));
            // valid_from and last_change default to CURRENT_TIMESTAMP, so a row inserted without
            // these columns takes the time of the insert.
            columns.Add(new ColumnSchema("valid_from", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"));
            columns.Add(new ColumnSchema("season_start", MySqlDbType.Int32, false, false)); //month
            columns.Add(new ColumnSchema("season_end", MySqlDbType.Int32, false, false)); //month
            columns.Add(new ColumnSchema("divergent_start", MySqlDbType.DateTime, false, false));
            columns.Add(new ColumnSchema("last_change", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"));
            columns.Add(new ColumnSchema("external_id", MySqlDbType.VarChar, false, false));
            MySqlSchema.CreateTable(connection as MySqlConnection, "bin_service_info", columns, "id");
            // The key to bin is added only after CreateTable, because it needs bin_service_info to
            // exist; unlike the bin_movement keys, this call passes no key actions.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "bin_service_info", "bin_id", "bin", "id", "FK_bin_service_info_bin");
        }
    }
}
