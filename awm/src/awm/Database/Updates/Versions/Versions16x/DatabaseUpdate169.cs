/*
 * Step 169 extends the MySQL schema on the given connection in several ways. It adds five text
 * columns to collectionpoint and creates a tracking_image table holding an id and a long binary
 * image. It adds image_id links from waypoint and vehicle_history to that table, adds planned and
 * processed tour and vehicle links on complaint, and renames complaint.edit_state. All of this
 * runs between statements that switch foreign_key_checks off and back on for the session. Each
 * foreign key follows its column, and tracking_image is created before any key points at it.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    public class DatabaseUpdate169 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate169() : base(169) { }

        protected override void Execute(IDbConnection connection)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // MySQL's foreign_key_checks is a session variable, so this setting affects only
                // this connection. While it is 0, the foreign keys added below are created without
                // checking existing rows against the referenced tables.
                cmd.CommandText = "SET foreign_key_checks = 0;";
                cmd.ExecuteNonQuery();
            }

            OnMessageAnnounced("Füge Spalte PICKUP_POINT_STREET zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_street", MySqlDbType.Text);

            OnMessageAnnounced("Füge Spalte PICKUP_POINT_HOUSENUMBER zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_housenumber", MySqlDbType.Text);

            OnMessageAnnounced("Füge Spalte PICKUP_POINT_ZIPCODE zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_zipcode", MySqlDbType.Text);

            OnMessageAnnounced("Füge Spalte PICKUP_POINT_CITY zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_city", MySqlDbType.Text);

            OnMessageAnnounced("Füge Spalte LOCATION_INFORMATION zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "location_information", MySqlDbType.Text);

            OnMessageAnnounced("Erstelle Tabelle TRACKING__IMAGE");
            // The table definition is built as a list and handed over in one call. tracking_image
            // must exist before the waypoint and vehicle_history keys below reference its id.
            var columns_trackingimage = new List<ColumnSchema>();
            columns_trackingimage.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            columns_trackingimage.Add(new ColumnSchema("image", MySqlDbType.LongBlob, true, false, false, null));

            // This cast to MySqlConnection, and the same cast in each AddForeignKey call, throws
            // InvalidCastException if the IDbConnection belongs to another provider type.
            MySqlSchema.CreateTable((MySqlConnection)connection, "tracking_image", columns_trackingimage, "id");


            OnMessageAnnounced("Füge Spalte IMAGE__ID in Tabelle WAYPOINT hinzu");
            // Each column is added before its foreign key, because AddForeignKey names a column
            // that must already exist. The string "NULL" is passed here where earlier calls pass
            // values such as "0".
            MySqlSchema.AddColumn(connection, connection.Database, "waypoint", "image_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waypoint", "image_id", "tracking_image", "id", "FK_waypoint_image_id_tracking_image_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte IMAGE__ID in Tabelle VEHICLE_HISTORY hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vehicle_history", "image_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_history", "image_id", "tracking_image", "id", "FK_vehicle_history_image_id_tracking_image_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte PLANNED__DATE in Tabelle COMPLAINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "planned_date", MySqlDbType.DateTime, false, false, false, false, "NULL");

            OnMessageAnnounced("Füge Spalte PLANNED__VEHICLE__ID in Tabelle COMPLAINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "planned_vehicle_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            // planned_vehicle_id and processed_vehicle_id point at vehicle.id, while
            // planned_tour_id and processed_tour_id point at tour.id. Both referenced tables must
            // therefore already have an id column. Each key gets its own constraint name built
            // from table and column names.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint", "planned_vehicle_id", "vehicle", "id", "FK_complaint_planned_vehicle_id_vehicle_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte PLANNED__TOUR__ID in Tabelle COMPLAINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "planned_tour_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint", "planned_tour_id", "tour", "id", "FK_complaint_planned_tour_id_tour_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte PROCESSED__TOUR__ID in Tabelle COMPLAINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "processed_tour_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint", "processed_tour_id", "tour", "id", "FK_complaint_processed_tour_id_tour_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte PROCESSED__VEHICLE__ID in Tabelle COMPLAINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "complaint", "processed_vehicle_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "complaint", "processed_vehicle_id", "vehicle", "id", "FK_complaint_processed_vehicle_id_vehicle_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);

            OnMessageAnnounced("Spalte EDIT__STATE in Tabelle COMPLAINT in EXECUTION__STATE umbennen");
            // After the rename, the column exists only as execution_state, so code that still
            // reads edit_state fails. The Int32 type, a flag and "0" are passed along with the two
            // names.
            MySqlSchema.Rename(connection, "complaint", "edit_state", "execution_state", MySqlDbType.Int32, true, false, "0");

            using (IDbCommand cmd = connection.CreateCommand())
            {
                // This restores foreign_key_checks to 1, so later statements on this connection
                // are checked again. Keys added while checks were off stay in place, and rows
                // written earlier are not re-checked.
                cmd.CommandText = "SET foreign_key_checks = 1;";
                cmd.ExecuteNonQuery();
            }
        }        
        
    }
}
