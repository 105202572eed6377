/*
 * Schema step 187 adds the Text columns pickup_point_description and bin_info to
 * collectionpoint_tour, an is_archived column to vehicle and external_id to arc. It also creates
 * the tracking_meta table. tracking_meta gets foreign keys to vehicle, tour and tracking, each
 * added after CreateTable so that the column exists. For these calls the connection is cast to
 * MySqlConnection, which throws InvalidCastException for any other connection type. Update 188
 * drops nr_of_loaders, setup_duration and tear_down_duration from this table again.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions18x
{
    public class DatabaseUpdate187 : DatabaseUpdate
    {
        public DatabaseUpdate187()
            : base(187)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Spalte pickuppoint_description wird zur Tabelle collectionpoint_tour hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "pickup_point_description", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, false, "NULL");

            OnMessageAnnounced("Spalte bin_info wird zur Tabelle collectionpoint_tour hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "bin_info", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, false, "NULL");

            OnMessageAnnounced("Spalte is_archived wird zur Tabelle vehicle hinzugefügt");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "is_archived", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Erstelle neue Tabelle TRACKING_META");
            List<ColumnSchema> columns = new List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, null));
            // The default for time is the SQL expression CURRENT_TIMESTAMP(), given as text.
            columns.Add(new ColumnSchema("time", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP()"));
            // The three reference columns vehicle_id, tour_id and tracking_id default to "NULL";
            // the foreign keys below point them at vehicle, tour and tracking.
            columns.Add(new ColumnSchema("vehicle_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL"));
            columns.Add(new ColumnSchema("tour_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL"));
            columns.Add(new ColumnSchema("nr_of_loaders", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "0"));
            columns.Add(new ColumnSchema("setup_duration", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "0"));
            columns.Add(new ColumnSchema("tear_down_duration", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "0"));
            columns.Add(new ColumnSchema("tracking_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, "NULL"));
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "tracking_meta", columns, "id");
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "tracking_meta", "vehicle_id", "vehicle", "id", "FK_tracking_meta_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "tracking_meta", "tour_id", "tour", "id", "FK_tracking_meta_tour", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            // Unlike the vehicle and tour keys, both actions on the tracking key are Cascade, so
            // tracking_meta rows follow their tracking row instead of having the reference set to
            // NULL.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "tracking_meta", "tracking_id", "tracking", "id", "FK_tracking_meta_tracking", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);


            OnMessageAnnounced("Füge Spalte EXTERNAL_ID zur Tabelle ARC hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "arc", "external_id", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, false, "NULL");
        }
    }
}
