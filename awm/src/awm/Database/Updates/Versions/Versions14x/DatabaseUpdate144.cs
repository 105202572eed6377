/*
 * Adds last_change DateTime columns to four tables, a link from weighing_event to community_tariff
 * and an is_lockable flag on collectionvat. It also redefines two existing columns and seeds two
 * system defaults. It depends on community_tariff, created by update 140, being present when its
 * column and foreign key are added.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate144 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    public DatabaseUpdate144() : base(144) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("LAST_CHANGE Spalten hinzufügen");
      MySqlSchema.AddColumn(connection, connection.Database, "community", "last_change", MySqlDbType.DateTime, false, false, false, false, null);
      // community_tariff comes from update 140, so this call fails on a schema where that update
      // has not run.
      MySqlSchema.AddColumn(connection, connection.Database, "community_tariff", "last_change", MySqlDbType.DateTime, false, false, false, false, null);
      MySqlSchema.AddColumn(connection, connection.Database, "collectionvatdepot", "last_change", MySqlDbType.DateTime, false, false, false, false, null);
      MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "last_change", MySqlDbType.DateTime, false, false, false, false, null);

      OnMessageAnnounced("Füge Spalte COMMUNITY_TARIFF_ID der Tabelle WEIGHING_EVENT hinz");
      MySqlSchema.AddColumn(connection, connection.Database, "weighing_event", "community_tariff_id", MySqlDbType.Int32, false, false, false, false, null);
      // The second referential action is SetNull, which MySQL accepts only on a nullable column,
      // matching the null default passed when community_tariff_id was added.
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "weighing_event", "community_tariff_id", "community_tariff", "id", "FK_weighing_event_community_tariff_id", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

      OnMessageAnnounced("Füge Spalte IS_LOCKABLE der Tabelle COLLECTIONVAT hinzu");
      // Existing collectionvat rows receive the "0" default for is_lockable.
      MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "is_lockable", MySqlDbType.Int16, true, false, false, false, "0");

      OnMessageAnnounced("Datentyp für Spalte IS_DELETED in der Tabelle COLLECTIONVAT anpassen");
      MySqlSchema.Modify(connection, "collectionvat", "is_deleted", MySqlDbType.Int16, false, null);

      OnMessageAnnounced("Spalte TOPNUMBER in der Tabelle COLLECTIONPOINT nicht NOT NULL setzen");
      MySqlSchema.Modify(connection, "collectionpoint", "topnumber", MySqlDbType.VarChar, false, null);

      using (IDbCommand command = connection.CreateCommand())
      {
        // Both default values are written as string literals into the value column of the system
        // table.
        command.CommandText = "INSERT INTO system(attribute, value) VALUES('default_minimum_connection_length', '500'), ('default_dump_zone', '200');";
        command.ExecuteNonQuery();
      }
    }
  }
}
