/*
 * Adds an Int32 collections_per_year column to collectionvat with default "0", so existing rows
 * receive 0.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate149 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    /// <summary>
    /// Registers with the base class as update number 149.
    /// </summary>
    public DatabaseUpdate149() : base(149) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("Spalte COLLECTIONS_PER_YEAR wird zur Tabelle COLLECTIONVAT hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "collections_per_year", MySqlDbType.Int32, false, false, true, false, "0");
    }
  }
}
