/*
 * Moves community tariffs from a text column on community into a separate community_tariff table,
 * adds a table linking tours, communities and tariffs, and seeds two system settings. The steps
 * run in dependency order: each referenced table is created before any foreign key points at it,
 * and the new tariff_id column exists before the old text column is dropped. All schema calls
 * share the one open connection, cast to MySqlConnection where the helper takes one.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate140 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    /// <summary>
    /// Passes 140 to the base DatabaseUpdate as this update's number.
    /// </summary>
    public DatabaseUpdate140() : base(140) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("Erstelle Tabelle COMMUNITY_TARIFF");
      List<ColumnSchema> tariffColumns = new List<ColumnSchema>();
      tariffColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
      tariffColumns.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));
      tariffColumns.Add(new ColumnSchema("description", MySqlDbType.Text, false, false, false, ""));
      // Must run before the foreign key below and before tour_community_tariff, because both
      // reference community_tariff.id.
      MySqlSchema.CreateTable((MySqlConnection)connection, "community_tariff", tariffColumns, "id", Engine.InnoDB);
      // Tariff names are unique, so inserting a second tariff with an existing name fails.
      MySqlSchema.AddUnique((MySqlConnection)connection, "community_tariff", "name", "UNIQUE_community_tariff_name");
      OnMessageAnnounced("Füge Spalte TARIFF_ID zur Tabelle COMMUNITY hinzu");
      MySqlSchema.AddColumn(connection, connection.Database, "community", "tariff_id", MySqlDbType.Int32, false, false, false, false, null);
      // The second referential action is SetNull, which MySQL accepts only on a nullable column,
      // matching the null default given to tariff_id above.
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "community", "tariff_id", "community_tariff", "id", "FK_community_community_tariff_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);
      OnMessageAnnounced("Entferne Text Spalte TARIFF aus der Tabelle TARIFF");
      // Drops the old text column. No step in this update copies its values into community_tariff,
      // so tariff text already stored on communities is not carried over.
      MySqlSchema.DropColumn(connection, "community", "tariff");
      OnMessageAnnounced("Erstelle Tabelle TOUR_COMMUNITY_TARIFF");
      List<ColumnSchema> tourTariffColumns = new List<ColumnSchema>();
      tourTariffColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
      tourTariffColumns.Add(new ColumnSchema("tour_id", MySqlDbType.Int32, true, false, false, null));
      tourTariffColumns.Add(new ColumnSchema("community_id", MySqlDbType.Int32, true, false, false, null));
      tourTariffColumns.Add(new ColumnSchema("tariff_id", MySqlDbType.Int32, true, false, false, null));
      // Each row links one tour, one community and one tariff, and all three foreign keys below
      // use NoAction for both actions.
      MySqlSchema.CreateTable((MySqlConnection)connection, "tour_community_tariff", tourTariffColumns, "id", Engine.InnoDB);
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour_community_tariff", "tour_id", "tour", "id", "FK_tour_com_tariff_tour_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour_community_tariff", "community_id", "community", "id", "FK_tour_com_tariff_community_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour_community_tariff", "tariff_id", "community_tariff", "id", "FK_tour_com_tariff_tariff_id", ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);
      using (IDbCommand command = connection.CreateCommand())
      {
        // Adds two rows to the system attribute/value table.
        command.CommandText = "INSERT INTO system(attribute, value) VALUES('customer_code', ''), ('customer_full_name', '');";
        command.ExecuteNonQuery();
      }
    }
  }
}
