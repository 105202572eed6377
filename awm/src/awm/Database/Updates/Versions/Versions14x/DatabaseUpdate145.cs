/*
 * Adds VarChar external_id columns to collectionvat, collectionpoint and fraction, and a VarChar
 * type column to community_tariff, each with a null default.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate145 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    public DatabaseUpdate145() : base(145) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("EXTERNAL_ID Spalten hinzufügen");
      MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "external_id", MySqlDbType.VarChar, false, false, false, false, null);
      MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "external_id", MySqlDbType.VarChar, false, false, false, false, null);
      MySqlSchema.AddColumn(connection, connection.Database, "fraction", "external_id", MySqlDbType.VarChar, false, false, false, false, null);

      OnMessageAnnounced("Spalte TYP in Tabelle COMMUNITY_TARIFF hinzufügen");
      // community_tariff must already exist from update 140.
      MySqlSchema.AddColumn(connection, connection.Database, "community_tariff", "type", MySqlDbType.VarChar, false, false, false, false, null);
    }
  }
}
