/*
 * Extends collection_tariff with a fraction link, a Double volume, a Double collections_per_year
 * and a Text code column, each added with an explicit default. Only fraction_id gets a foreign
 * key.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate148 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    public DatabaseUpdate148() : base(148) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("Spalte FRACTION_ID wird zur Tabelle COLLECTION_TARIFF hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "fraction_id", MySqlDbType.Int32, false, false, false, false, "NULL");
      // The constraint comes after the column it covers. Its second action is SetNull, which MySQL
      // accepts only on a nullable column, matching the "NULL" default.
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_tariff", "fraction_id", "fraction", "id", "FK_collection_tariff_fraction", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

      OnMessageAnnounced("Spalte VOLUME wird zur Tabelle COLLECTION_TARIFF hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "volume", MySqlDbType.Double, false, false, false, false, "0");

      OnMessageAnnounced("Spalte COLLECTIONS_PER_YEAR wird zur Tabelle COLLECTION_TARIFF hinzugefügt");
      // collections_per_year is a Double here, while update 149 adds an Int32 column with the same
      // name to collectionvat.
      MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "collections_per_year", MySqlDbType.Double, false, false, false, false, "0");

      OnMessageAnnounced("Spalte CODE wird zur Tabelle COLLECTION_TARIFF hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "collection_tariff", "code", MySqlDbType.Text, false, false, false, false, "NULL");
    }
  }
}
