/*
 * Schema update 249 removes image and notification links. It drops foreign keys on vehicle_history
 * and waypoint, the columns vehicle_history.image_id and collectionpoint_tour.is_favourite, and
 * the tables photos and tracking_image. Keys are dropped before the column or table they involve,
 * so the two keys named for tracking_image are gone before that table is dropped last.
 */
using Zalnetec.Library.Database.Updates;
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    public class DatabaseUpdate249 : DatabaseUpdate
    {
        public DatabaseUpdate249()
            : base(249)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            this.OnMessageAnnounced("Lösche Spalte vehicle_history.image_id");
            // The key is dropped before its column, because MySQL does not remove a column while a
            // foreign key still uses it.
            MySqlSchema.DropForeignKey(connection, "vehicle_history", "FK_vehicle_history_image_id_tracking_image_id");
            MySqlSchema.DropColumn(connection, "vehicle_history", "image_id");

            this.OnMessageAnnounced("Lösche FK für waypoint.id_driver_notification");
            MySqlSchema.DropForeignKey(connection, "waypoint", "FK_waypoint_id_driver_notification");

            this.OnMessageAnnounced("Lösche FK für waypoint.image_id");
            MySqlSchema.DropForeignKey(connection, "waypoint", "FK_waypoint_image_id_tracking_image_id");
       
            this.OnMessageAnnounced("Lösche Spalte collectionpoint_tour.is_favourite");
            MySqlSchema.DropColumn(connection, "collectionpoint_tour", "is_favourite");

            this.OnMessageAnnounced("Lösche Tabelle PHOTOS");
            MySqlSchema.DropTable((MySqlConnection)connection, "photos");
            
            this.OnMessageAnnounced("Lösche Tabelle TRACKING_IMAGE");
            MySqlSchema.DropTable((MySqlConnection)connection, "tracking_image");
        }
    }
}
