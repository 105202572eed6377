/*
 * Adds an is_ignored flag to weighing_event and three raster Double columns to roadnetwork. It
 * creates collection_exception, which pairs an exception date and a replacement date with an
 * optional fraction and tour. Last, it adds a city column to default_bin_values from update 143.
 * The new table is created before its two foreign keys are added.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate147 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    public DatabaseUpdate147() : base(147) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("IS_IGNORED wird zur Tabelle WEIGHING_EVENT hinzugefügt");
      // is_ignored defaults to "0", so existing weighing events receive 0.
      MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "is_ignored", MySqlDbType.Int16, false, false, true, false, "0");

      OnMessageAnnounced("RASTER_SIZE wird zur Tabelle ROADNETWORK hinzugefügt");
      // The three raster columns each default to "0", so every existing roadnetwork row holds 0
      // for the size and both center values until it is set.
      MySqlSchema.AddColumn(connection, connection.Database, "roadnetwork", "raster_size", MySqlDbType.Double, false, false, true, false, "0");

      OnMessageAnnounced("RASTER_CENTER_LATITUDE wird zur Tabelle ROADNETWORK hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "roadnetwork", "raster_center_latitude", MySqlDbType.Double, false, false, true, false, "0");

      OnMessageAnnounced("RASTER_CENTER_LATITUDE wird zur Tabelle ROADNETWORK hinzugefügt");
      MySqlSchema.AddColumn(connection, connection.Database, "roadnetwork", "raster_center_longitude", MySqlDbType.Double, false, false, true, false, "0");

      OnMessageAnnounced("Tabelle COLLECTION_EXCEPTION wird erstellt");
      List<ColumnSchema> columns = new List<ColumnSchema>()
      {
        new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null),
        new ColumnSchema("exception_date", MySqlDbType.DateTime, true, false, null),
        new ColumnSchema("replacement_date", MySqlDbType.DateTime, true, false, null),
        new ColumnSchema("id_fraction", MySqlDbType.Int32, false, false, "NULL"),
        new ColumnSchema("id_tour", MySqlDbType.Int32, false, false, "NULL"),
      };
      // Created before the two foreign keys below. The fraction and tour columns take "NULL" as
      // their default, and both constraints use NoAction for both actions.
      MySqlSchema.CreateTable((MySqlConnection)connection, "collection_exception", columns, "id", Engine.InnoDB);
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_exception", "id_fraction", "fraction", "id", "FK_collection_exception_fraction", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "collection_exception", "id_tour", "tour", "id", "FK_collection_exception_tour", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

      OnMessageAnnounced("Spalte CITY wird zur Tabelle DEFAULT_BIN_VALUES hinzugefügt");
      // default_bin_values comes from update 143, so that update must have run first.
      MySqlSchema.AddColumn(connection, connection.Database, "default_bin_values", "city", MySqlDbType.Text, false, false, false, false, "");
    }
  }
}
