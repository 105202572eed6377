/*
 * Adds one VarChar column, description, to collection_exception after announcing it. Like
 * id_fraction in update 178, it passes null as its default instead of a string.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
  /// <summary>
  /// Database-Update
  /// </summary>
  public class DatabaseUpdate179 : DatabaseUpdate
  {
    public DatabaseUpdate179() : base(179)
    {
    }


    protected override void Execute(IDbConnection connection)
    {
      this.OnMessageAnnounced("Neue Spalte collection_exception.description");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_exception", "description", MySqlDbType.VarChar, false, false, false, false, null, null);
    }

  }
}
