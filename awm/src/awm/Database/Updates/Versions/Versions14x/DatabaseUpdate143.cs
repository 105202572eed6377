/*
 * Creates default_bin_values, which stores an Int32 volume and a Double weight per fraction, each
 * with "0" as its default. It then ties fraction_id to fraction.id with a foreign key.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate143 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    public DatabaseUpdate143() : base(143) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("Erstelle Tabelle DEFAULT_BIN_VALUES");
      List<ColumnSchema> list = new List<ColumnSchema>()
      {
        new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null),
        new ColumnSchema("volume", MySqlDbType.Int32, true, false, true, "0"),
        new ColumnSchema("weight", MySqlDbType.Double, true, false, true, "0"),
        new ColumnSchema("fraction_id", MySqlDbType.Int32, true, false, false, null)
      };
      // Created before the foreign key, which needs both this table and fraction to exist. Update
      // 147 later adds a city column to this table.
      MySqlSchema.CreateTable((MySqlConnection)connection, "default_bin_values", list, "id", Engine.InnoDB);
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "default_bin_values", "fraction_id", "fraction", "id", "FK_DEFAULT_BIN_WEIGHT_FRACTION_ID", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
    }
  }
}
