/*
 * Adjusts several existing tables. It recreates the foreign key from collection_event to
 * collectionvat with SetNull as the second action, extends note with dates and links to tracking
 * and waypoint, adds sequence columns, and makes community names unique. It also adds comment,
 * category and speed columns. Each foreign key and the unique index come after the column they
 * cover.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate146 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    public DatabaseUpdate146() : base(146) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("FK_collectionevent_id_collectionvat wird angepasst");
      // The old constraint is dropped first, because a new one with the same name cannot be added
      // while it exists. Between these two lines collection_event has no foreign key on
      // id_collectionvat.
      MySqlSchema.DropForeignKey(connection, "collection_event", "FK_collectionevent_id_collectionvat");
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_event", "id_collectionvat", "collectionvat", "id", "FK_collectionevent_id_collectionvat", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

      OnMessageAnnounced("Tabelle NOTE wird erweitert");
      // Passes CURRENT_TIMESTAMP() as the default. Rows present when the column is added, and new
      // rows inserted without a value, get the current time.
      MySqlSchema.AddColumn(connection, connection.Database, "note", "creation_date", MySqlDbType.DateTime, false, false, true, false, "CURRENT_TIMESTAMP()");
      MySqlSchema.AddColumn(connection, connection.Database, "note", "processed_date", MySqlDbType.DateTime, false, false, false, false, "NULL");
      MySqlSchema.AddColumn(connection, connection.Database, "note", "tracking_id", MySqlDbType.Int32, false, false, false, false, "NULL");
      MySqlSchema.AddColumn(connection, connection.Database, "note", "waypoint_id", MySqlDbType.Int32, false, false, false, false, "NULL");
      // Both note foreign keys use SetNull as their second action, which MySQL allows only because
      // tracking_id and waypoint_id were added with "NULL" defaults just above.
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "note", "tracking_id", "tracking", "id", "FK_note_tracking_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "note", "waypoint_id", "waypoint", "id", "FK_note_waypoint_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

      OnMessageAnnounced("Tabelle COLLECTIONPOINT_TOUR wird mit SEQUENCE erweitert");
      MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "sequence", MySqlDbType.Int32, false, false, false, false, "NULL");

      OnMessageAnnounced("Tabelle DRIVER_NOTIFICATION wird mit SEQUENCE erweitert");
      MySqlSchema.AddColumn(connection, connection.Database, "driver_notification", "sequence", MySqlDbType.Int32, false, false, false, false, "NULL");

      OnMessageAnnounced("NAME in Tabelle COMMUNITY wird UNIQUE");
      // Redefines name before the unique index is added. If two communities already share a name,
      // AddUnique fails.
      MySqlSchema.Modify(connection, "community", "name", MySqlDbType.VarChar, false, "");
      MySqlSchema.AddUnique((MySqlConnection)connection, "community", "name", "name_UNIQUE");

      OnMessageAnnounced("COMMENT in Tabelle COLLECTION_EVENT wird hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "comment", MySqlDbType.Text, false, false, false, false, "NULL");

      OnMessageAnnounced("COMMENT in Tabelle WEIGHING_EVENT wird hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "comment", MySqlDbType.Text, false, false, false, false, "NULL");

      OnMessageAnnounced("CATEGORY in Tabelle ARC wird hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "arc", "category", MySqlDbType.Text, false, false, false, false, "");

      OnMessageAnnounced("AVG_SPEED_CONNECTION in Tabelle ARC wird hinzugefügt");
      // Both arc speed columns default to "0", so every existing arc row starts with 0 for each
      // speed.
      MySqlSchema.AddColumn(connection, connection.Database, "arc", "avg_speed_connection", MySqlDbType.Double, false, false, false, false, "0");

      OnMessageAnnounced("AVG_SPEED_COLLECTION in Tabelle ARC wird hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "arc", "avg_speed_collection", MySqlDbType.Double, false, false, false, false, "0");

      OnMessageAnnounced("CATEGORY in Tabelle VEHICLE wird hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "category", MySqlDbType.Text, false, false, false, false, "");
    }
  }
}
