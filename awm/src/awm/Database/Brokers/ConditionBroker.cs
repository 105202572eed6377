/*
 * Maps rule-engine conditions to the condition_definition table and loads each condition's values
 * from condition_value. FillObject delegates to the static FillCondition, which reads the
 * definition row and then issues one further query per condition to fetch its values and link them
 * back to it.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Text;
using zalnetec.awm.RuleEngine.Models;
using zalnetec.awm.RuleEngine.Enum;
using Zalnetec.Library.Database;

namespace zalnetec.awm.Database.Brokers
{
    public class ConditionBroker : PrisatraBroker<Condition>
    {
        public ConditionBroker(PrisatraDatabaseFacade facade) : base(facade, "condition_definition", false, false)
        {
            TableColumns = new string[] { "name", "field_name", "operators", "type", "implementation" };
        }

        /// <summary>
        /// Being static and taking the facade as an argument, it can build a condition from any row
        /// carrying these columns, without a broker instance.
        /// </summary>
        public static Condition FillCondition(DataRow row, IDbConnection connection, IFacade facade)
        {
            Condition condition = new Condition()
            {
                Id = row.GetInt("id"),
                Name = row.GetString("name"),
                FieldName = row.GetString("field_name"),
                Operators = (Operator)row.GetInt("operators"),
                Type = (ConditionType)row.GetInt("type"),
                Implementation = row.GetString("implementation")
            };

            // Load Values for Condition
            IDbCommand valuesCmd = connection.CreateCommand();
            // The condition id is bound as a parameter; only the table and column names are
            // formatted into the SQL text.
            valuesCmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1} = @id_condition", "condition_value", "id_condition");
            IDbDataParameter idParam = valuesCmd.CreateParameter();
            idParam.ParameterName = "@id_condition";
            idParam.Value = condition.Id;
            valuesCmd.Parameters.Add(idParam);
            // The cast requires the command to be a MySqlCommand, so this works only on a MySQL
            // connection.
            var valuesAdapter = new MySqlDataAdapter((MySqlCommand)valuesCmd);
            DataSet valuesDataSet = new DataSet();
            valuesAdapter.Fill(valuesDataSet);

            foreach (DataRow valueRow in valuesDataSet.Tables[0].Rows)
            {
                ConditionValue conditionValue = ConditionValueBroker.FillConditionValue(valueRow, connection, facade);

                // Each value gets a back-reference to its condition and is reset to not dirty so
                // loading does not count as a change; with no value rows, Values is left as
                // constructed.
                conditionValue.Condition = condition;
                condition.Values.Add(conditionValue);
                conditionValue.MarkAsNotDirty();
            }
            return condition;
        }

        protected override List<IDbDataParameter> GetParameters(Condition item)
        {
            return new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name),
                MySqlQueryHelper.CreateParam("field_name", MySqlDbType.VarChar, item.FieldName),
                MySqlQueryHelper.CreateParam("operators", MySqlDbType.Int32, item.Operators),
                MySqlQueryHelper.CreateParam("type", MySqlDbType.Int32, item.Type),
                MySqlQueryHelper.CreateParam("implementation", MySqlDbType.VarChar, item.Implementation),
            };
        }

        protected override Condition FillObject(DataRow row, IDbConnection connection)
        {
            return FillCondition(row, connection, this.facade);
        }
    }
}
