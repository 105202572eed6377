/*
 * Adds collection_exception.id_fraction, makes replacement_date accept NULL, and adds two numeric
 * employee columns. It then builds the same four condition and rule tables, with the same column
 * lists and foreign keys, as update 176. It ends by adding scenario.general_specification again,
 * this time as LongText rather than Text. Steps run in the written order on one connection, each
 * preceded by a progress message. The foreign-key calls depend on the tables created just before
 * them.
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
  /// Database-Update
  /// </summary>
  public class DatabaseUpdate178 : DatabaseUpdate
  {
    /// <summary>
    /// Passes 178 to the base class as this update's number.
    /// </summary>
    public DatabaseUpdate178() : base(178)
    {
    }


    protected override void Execute(IDbConnection connection)
    {
      this.OnMessageAnnounced("Neue Spalte COLLECTION_EXCEPTION.ID_FRACTION");
      // id_fraction is the only column in this update added with a null default instead of a
      // string, and no foreign key is created for it.
      MySqlSchema.AddColumn(connection, connection.Database, "collection_exception", "id_fraction", MySqlDbType.Int32, false, false, false, false, null, null);


      this.OnMessageAnnounced("SET REPLACEMENT_DATE TO NULLABLE");
      using (IDbCommand cmd = connection.CreateCommand())
      {
        // CHANGE COLUMN keeps the name replacement_date and redefines it as DATETIME NULL, so
        // existing values stay while the column starts accepting NULL.
        cmd.CommandText = "ALTER TABLE collection_exception CHANGE COLUMN replacement_date replacement_date DATETIME NULL;";
        cmd.ExecuteNonQuery();
      }
      MySqlSchema.Modify(connection, "collection_exception", "replacement_date", MySqlDbType.DateTime, false, null);


      this.OnMessageAnnounced("Neue Spalte EMPLOYEE.HOLIDAY_ENTITLEMENT");
      // Both employee columns are Double with default "0". Unlike every other AddColumn call in
      // this update, they set the third flag to true.
      MySqlSchema.AddColumn(connection, connection.Database, "employee", "holiday_entitlement", MySqlDbType.Double, false, false, true, false, "0", null);

      this.OnMessageAnnounced("Neue Spalte EMPLOYEE.DAILY_WORKLOAD");
      MySqlSchema.AddColumn(connection, connection.Database, "employee", "daily_workload", MySqlDbType.Double, false, false, true, false, "0", null);

      this.OnMessageAnnounced("Erstelle neue Tabelle CONDITION_DEFINITION");
      // Identical to the list in update 176: only id carries both flags and serves as the key for
      // CreateTable.
      var conditionDefinitionColumns = new List<ColumnSchema> {
        new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
        new ColumnSchema("name", MySqlDbType.VarChar, true, false, null),
        new ColumnSchema("field_name", MySqlDbType.VarChar, false, false, null),
        new ColumnSchema("operators", MySqlDbType.Int32, false, false, null),
        new ColumnSchema("type", MySqlDbType.Int32, true, false, null),
        new ColumnSchema("implementation", MySqlDbType.VarChar, false, false, null)
      };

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
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "condition_value", "id_condition", "condition_definition", "id", "FK_condition_value_id_condition");


      this.OnMessageAnnounced("Erstelle neue Tabelle RULE");
      var ruleColumns = new List<ColumnSchema> {
        new ColumnSchema("id", MySqlDbType.Int32, true, true, null),
        new ColumnSchema("name", MySqlDbType.VarChar, false, false, null),
        new ColumnSchema("id_scenario", MySqlDbType.Int32, true, false, null)
      };
      MySqlSchema.CreateTable((MySqlConnection)connection, "rule", ruleColumns, "id");

      // As in update 176, each key is added after both of its tables exist, and this one also
      // needs scenario to be present already.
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

      MySqlSchema.AddForeignKey((MySqlConnection)connection, "rule_condition", "id_condition", "condition_definition", "id", "FK_rule_condition_id_condition");
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "rule_condition", "id_rule", "rule", "id", "FK_rule_condition_id_rule");
      // The three keys reference condition_definition, rule and condition_value, all created
      // earlier in this method.
      MySqlSchema.AddForeignKey((MySqlConnection)connection, "rule_condition", "id_value", "condition_value", "id", "FK_rule_condition_id_value");


      this.OnMessageAnnounced("Füge Spalte GENERAL_SPECIFICATION zur Tabelle SCENARIO hinzu");
      // general_specification is added here as LongText, while update 176 adds a column with the
      // same name as Text.
      MySqlSchema.AddColumn(connection, connection.Database, "scenario", "general_specification", MySqlDbType.LongText, false, false, false, false, "", null);
    }
  }
}
