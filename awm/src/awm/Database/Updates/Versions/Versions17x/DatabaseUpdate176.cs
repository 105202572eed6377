/*
 * Extends the schema in one pass. It builds four linked tables for conditions and rules, then adds
 * columns to scenario, collectionvat, vehicle, tour and driver_notification, and redefines
 * collectionvat.is_deleted. Each step first reports a German progress message through
 * OnMessageAnnounced and then runs on the single connection handed to Execute, so the steps run
 * strictly in the written order. Every table is created before any foreign key that points at it.
 * The table and key helpers need the connection cast to MySqlConnection, while the SQL command and
 * AddColumn use the IDbConnection directly.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions17x
{
  /// <summary>
  /// Database-Update, um Bedingungen und Regeln in der Datenbank einzutragen
  /// </summary>
  public class DatabaseUpdate176 : DatabaseUpdate
  {

    /// <summary>
    /// Passes 176 to the base class as this update's number; the class holds no other state.
    /// </summary>
    public DatabaseUpdate176() : base(176) { }

    protected override void Execute(IDbConnection connection)
    {
      this.OnMessageAnnounced("Erstelle neue Tabelle CONDITION_DEFINITION");
      // In each column list of this method, only id has both flags set to true, and id is also the
      // column that CreateTable receives as the key.
      var conditionDefinitionColumns = new List<ColumnSchema> {
        new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
        new ColumnSchema("name", MySqlDbType.VarChar, true, false, null),
        new ColumnSchema("field_name", MySqlDbType.VarChar, false, false, null),
        new ColumnSchema("operators", MySqlDbType.Int32, false, false, null),
        new ColumnSchema("type", MySqlDbType.Int32, true, false, null),
        new ColumnSchema("implementation", MySqlDbType.VarChar, false, false, null)
      };

      // The cast throws InvalidCastException if Execute is given a connection that is not a
      // MySqlConnection.
      MySqlSchema.CreateTable((MySqlConnection)connection, "condition_definition", conditionDefinitionColumns, "id");


      this.OnMessageAnnounced("Erstelle neue Tabelle CONDITION_VALUE");
      var conditionValueColumn = new List<ColumnSchema>
        {
            new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
            new ColumnSchema("id_condition", MySqlDbType.Int32, true, false, null),
            new ColumnSchema("value", MySqlDbType.VarChar, true, false, null),
            new ColumnSchema("name", MySqlDbType.VarChar, false, false, null)
        };
      MySqlSchema.CreateTable((MySqlConnection)connection, "condition_value", conditionValueColumn, "id");
      // condition_value.id_condition references condition_definition.id, which is why
      // condition_definition has to be created first.
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "condition_value", "id_condition", "condition_definition", "id", "FK_condition_value_id_condition");


      this.OnMessageAnnounced("Erstelle neue Tabelle RULE");
      var ruleColumns = new List<ColumnSchema> {
        new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
        new ColumnSchema("name", MySqlDbType.VarChar, false, false, null),
        new ColumnSchema("id_scenario", MySqlDbType.Int32, true, false, null)
      };
      MySqlSchema.CreateTable((MySqlConnection)connection, "rule", ruleColumns, "id");

      // scenario is not created in this update, so this key relies on that table already existing
      // with an id column.
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "rule", "id_scenario", "scenario", "id", "FK_rule_id_scenario");


      this.OnMessageAnnounced("Erstelle neue Tabelle RULE_CONDITION");
      var ruleConditionColumns = new List<ColumnSchema> {
        new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
        new ColumnSchema("id_rule", MySqlDbType.Int32, true, false, null),
        new ColumnSchema("id_condition", MySqlDbType.Int32, true, false, null),
        new ColumnSchema("id_value", MySqlDbType.Int32, false, false, null),
        new ColumnSchema("value", MySqlDbType.VarChar, false, false, null),
        new ColumnSchema("operator", MySqlDbType.Int32, true, false, null),
        new ColumnSchema("conclusion", MySqlDbType.Int32, false, false, null),
        new ColumnSchema("sequence", MySqlDbType.Int32, true, false, null)
      };
      MySqlSchema.CreateTable((MySqlConnection)connection, "rule_condition", ruleConditionColumns, "id");

      // All three keys point at tables created earlier in this method, so they must stay after the
      // three CreateTable calls above.
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "rule_condition", "id_condition", "condition_definition", "id", "FK_rule_condition_id_condition");
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "rule_condition", "id_rule", "rule", "id", "FK_rule_condition_id_rule");
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "rule_condition", "id_value", "condition_value", "id", "FK_rule_condition_id_value");


      this.OnMessageAnnounced("Füge Spalte GENERAL_SPECIFICATION zur Tabelle SCENARIO hinzu");
      MySqlSchema.AddColumn(connection, connection.Database, "scenario", "general_specification", MySqlDbType.Text, false, false, false, false, "", null);


      this.OnMessageAnnounced("Füge Spalte IS__BLACKLISTED zur Tabelle COLLECTIONVAT hinzu");
      MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "is_blacklisted", MySqlDbType.Int32, false, false, false, false, "0", null);


      this.OnMessageAnnounced("DEFAULT-Value für IS__DELETED = 0");
      using (var cmd = connection.CreateCommand())
      {
        // Rows whose is_deleted is NULL are set to 0 before the column is redefined, so existing
        // rows carry the same value that the default "0" gives to later inserts.
        cmd.CommandText = "UPDATE collectionvat SET is_deleted = 0 WHERE is_deleted IS NULL;";
        cmd.ExecuteNonQuery();
      }


      // Changes is_deleted to Int16 with default "0"; it runs after the UPDATE above, so no NULL
      // is left in the column when its definition changes.
      MySqlSchema.Modify(connection, "collectionvat", "is_deleted", MySqlDbType.Int16, true, "0");


      this.OnMessageAnnounced("Füge Spalte OWNERNAME zur Tabelle COLLECTIONVAT hinzu");
      MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "ownername", MySqlDbType.VarChar, false, false, false, false, "", null);


      this.OnMessageAnnounced("Füge Spalte EXTERNAL__ID zur Tabelle VEHICLE hinzu");
      MySqlSchema.AddColumn(connection, connection.Database, "vehicle", "external_id", MySqlDbType.VarChar, false, false, false, false, "", null);


      this.OnMessageAnnounced("Füge Spalte EXTERNAL__ID zur Tabelle TOUR hinzu");
      MySqlSchema.AddColumn(connection, connection.Database, "tour", "external_id", MySqlDbType.VarChar, false, false, false, false, "", null);


      this.OnMessageAnnounced("Füge Spalte LAST__CHANGE zur Tabelle DRIVER__NOTIFICATION hinzu");
      // The default text is MySQL syntax: last_change takes the current time when a row is
      // inserted and is set to the current time again whenever the row is updated.
      MySqlSchema.AddColumn(connection, connection.Database, "driver_notification", "last_change",
        MySqlDbType.DateTime, false, false, false, false, "CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP", null);
    }
  }
}
