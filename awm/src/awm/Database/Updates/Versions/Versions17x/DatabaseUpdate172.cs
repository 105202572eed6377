/*
 * Schema step 172 adds single columns to collection_event, tour, complaint, cluster and arc, and
 * reshapes the driver notifications. The existing driver_notification table is renamed to
 * driver_notification_list, and a new driver_notification table is built with foreign keys to
 * employee, vehicle, tour and collectionpoint. A driver_notification_picture table is then created
 * that points at the new table. The order matters: the rename frees the table name, each table
 * exists before its foreign keys are added, and the picture table comes after the table it
 * references. The casts to MySqlConnection throw InvalidCastException for any other connection
 * type.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
    public class DatabaseUpdate172 : DatabaseUpdate
    {
        public DatabaseUpdate172()
            : base(172)
        { }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte IS__EXPORTED zur Tabelle COLLECTION__EVENT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "is_exported", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Tabelle DRIVER__NOTIFICATION wird in DRIVER__NOTIFICATION__LIST umbenannt");
            // This must run before the CreateTable call below, which reuses the name
            // driver_notification for the new table.
            MySqlSchema.Rename(connection, "driver_notification", "driver_notification_list");

            OnMessageAnnounced("Erstelle neue Tabelle DRIVER__NOTIFICATION");
            List<ColumnSchema> columns = new List<ColumnSchema>();
            columns.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, true, null));
            columns.Add(new ColumnSchema("driver_id", MySql.Data.MySqlClient.MySqlDbType.Int32));
            columns.Add(new ColumnSchema("vehicle_id", MySql.Data.MySqlClient.MySqlDbType.Int32));
            columns.Add(new ColumnSchema("tour_id", MySql.Data.MySqlClient.MySqlDbType.Int32));
            columns.Add(new ColumnSchema("comment", MySql.Data.MySqlClient.MySqlDbType.Text));
            columns.Add(new ColumnSchema("time", MySql.Data.MySqlClient.MySqlDbType.DateTime));
            columns.Add(new ColumnSchema("collectionpoint_id", MySql.Data.MySqlClient.MySqlDbType.Int32));
            columns.Add(new ColumnSchema("edit_state", MySql.Data.MySqlClient.MySqlDbType.Int32));
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "driver_notification", columns, "id");
            // Foreign keys are added only after CreateTable, because each one needs the table and
            // its column to exist. driver_id references employee.id.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "driver_notification", "driver_id", "employee", "id", "FK_driver_notification_driver", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "driver_notification", "vehicle_id", "vehicle", "id", "FK_driver_notification_vehicle", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "driver_notification", "tour_id", "tour", "id", "FK_driver_notification_tour", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
            // This constraint is named FK_driver_collectionpoint, without the notification part
            // the other three names have. Any later step that drops it must use this exact name.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "driver_notification", "collectionpoint_id", "collectionpoint", "id", "FK_driver_collectionpoint", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Erstelle Tabelle DRIVER_NOTIFICATION_PICTURE");
            List<ColumnSchema> pictureColumns = new List<ColumnSchema>();
            pictureColumns.Add(new ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false, null));
            pictureColumns.Add(new ColumnSchema("image", MySql.Data.MySqlClient.MySqlDbType.LongBlob, true, false, null));
            pictureColumns.Add(new ColumnSchema("driver_notification_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, null));
            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "driver_notification_picture", pictureColumns, "id");
            // Both actions on this key are Cascade, so pictures follow changes to their
            // driver_notification row instead of having the reference set to NULL as in the keys
            // above.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "driver_notification_picture", "driver_notification_id", "driver_notification", "id", "FK_driver_notification_picture", ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);

            OnMessageAnnounced("Füge Spalte SEQUENCE zur Tabelle TOUR hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "tour", "sequence", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte BIN_VOLUME zur Tabelle COMPLAINT hinzu");
            // bin_volume is the only column in this step added through the short AddColumn
            // overload, so it gets that overload's flags and default value.
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "bin_volume", MySql.Data.MySqlClient.MySqlDbType.Int32);

            OnMessageAnnounced("Füge Spalte BREAK_DURATION zur Tabelle CLUSTER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "break_duration", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte TOLL_ROAD_CATEGORY zur Tabelle ARC hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "arc", "toll_road_category", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "0");

        }
    }
}
