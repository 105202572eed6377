/*
 * Appends eight columns to tour, collection_tariff, collection_event, collectionpoint and
 * collectionvat, announcing each one before its AddColumn call. No step reads data or depends on
 * another. Six of the new columns are Text with an empty-string default. The two Int32 columns
 * differ: collectionpoint.is_deleted defaults to "0", tour.ignore_for_synchronisation to "".
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
  /// <summary>
  /// Database-Update
  /// </summary>
  public class DatabaseUpdate177 : DatabaseUpdate
  {
    /// <summary>
    /// Passes 177 to the base class as this update's number.
    /// </summary>
    public DatabaseUpdate177() : base(177)
    { }


    protected override void Execute(IDbConnection connection)
    {
      this.OnMessageAnnounced("Neue Spalte TOUR.IGNORE_FOR_SYNCHRONISATION");
      MySqlSchema.AddColumn(connection, connection.Database, "tour", "ignore_for_synchronisation", MySqlDbType.Int32, false, false, false, false, "", null);

      this.OnMessageAnnounced("Neue Spalte COLLECTION_TARIFF.EXTERNAL_ID");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "external_id", MySqlDbType.Text, false, false, false, false, "", null);

      this.OnMessageAnnounced("Neue Spalte COLLECTION_EVENT.SCALE_ID");
      // collection_event receives four of the eight new columns: scale_id, slipnumber, error and,
      // at the end, status.
      MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "scale_id", MySqlDbType.Text, false, false, false, false, "", null);

      this.OnMessageAnnounced("Neue Spalte COLLECTION_EVENT.SLIPNUMBER");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "slipnumber", MySqlDbType.Text, false, false, false, false, "", null);

      this.OnMessageAnnounced("Neue Spalte COLLECTION_EVENT.ERROR");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "error", MySqlDbType.Text, false, false, false, false, "", null);

      this.OnMessageAnnounced("Neue Spalte COLLECTIONPOINT.IS_DELETED");
      // This is_deleted is Int32 with default "0", whereas collectionvat.is_deleted is redefined
      // as Int16 in update 176.
      MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "is_deleted", MySqlDbType.Int32, false, false, false, false, "0", null);

      this.OnMessageAnnounced("Neue Spalte COLLECTIONVAT.LOCK_REASON");
      MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "lock_reason", MySqlDbType.Text, false, false, false, false, "", null);

      this.OnMessageAnnounced("Neue Spalte COLLECTION_EVENT.STATUS");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_event", "status", MySqlDbType.Text, false, false, false, false, "", null);
    }
  }
}
