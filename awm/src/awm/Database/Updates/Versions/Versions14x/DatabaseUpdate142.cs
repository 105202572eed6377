/*
 * Creates the collection_season table, which holds a start and an end DateTime per season and a
 * reference to a collectionvat row. It then ties that reference to collectionvat.id with a foreign
 * key.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate142 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    public DatabaseUpdate142() : base(142) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("Erstelle Tabelle COLLECTION_SEASON");
      List<ColumnSchema> list = new List<ColumnSchema>()
      {
        new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null),
        new ColumnSchema("start", MySqlDbType.DateTime, true, false, false, null),
        new ColumnSchema("end", MySqlDbType.DateTime, true, false, false, null),
        new ColumnSchema("collectionvat_id", MySqlDbType.Int32, true, false, null)
      };
      // The table must exist before the foreign key on the next line can be added, and
      // collectionvat must already be in the schema.
      MySqlSchema.CreateTable((MySqlConnection)connection, "collection_season", list, "id", Engine.InnoDB);
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_season", "collectionvat_id", "collectionvat", "id", "FK_collectionseason_collectionvat_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
    }
  }
}
