/*
 * Converts rows of the rule table into Rule objects and supplies parameters for writing them back.
 * FillRule builds a Rule from its row, loads its rule_condition rows, turns each into a condition
 * through RuleConditionBroker and sorts it into constraints or conditions, then adds the rule to
 * the facade cache. FillObject sends the base broker's row loading through FillRule.
 */
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using Zalnetec.Library.Database;
using zalnetec.awm.RuleEngine.Models;
using Rule = zalnetec.awm.RuleEngine.Models.Rule;
using zalnetec.awm.RuleEngine.Enum;

namespace zalnetec.awm.Database.Brokers
{
    public class RuleBroker : PrisatraBroker<Rule>
    {
        public RuleBroker(PrisatraDatabaseFacade facade) : base(facade, "rule", false, false)
        {
            // These are the same two columns that GetParameters supplies values for.
            TableColumns = new string[]
            {
                "name", "id_scenario"
            };
        }

        public static Rule FillRule(DataRow row, IDbConnection connection, IFacade facade)
        {

            Rule rule = new Rule()
            {
                Id = row.GetInt("id"),
                Name = row.GetString("name")
            };
            //Conditions
            IDbCommand conditionsCmd = connection.CreateCommand();
            // Sorting by sequence keeps each of the two lists in stored sequence order.
            conditionsCmd.CommandText = $"SELECT * FROM rule_condition WHERE id_rule = {rule.Id} order by sequence asc";
            MySqlDataAdapter conditionsAdapter = new MySqlDataAdapter((MySqlCommand)conditionsCmd);
            DataSet conditionsDataSet = new DataSet();
            conditionsAdapter.Fill(conditionsDataSet);
            foreach (DataRow conditionRow in conditionsDataSet.Tables[0].Rows)
            {
                RuleCondition ruleCondition = RuleConditionBroker.FillRuleCondition(conditionRow, connection, facade);
                // Any other base value type throws, so the whole rule fails to load and is never
                // cached.
                if (ruleCondition.BaseValue.Type == ConditionType.Constraint)
                    rule.RuleConstraints.Add(ruleCondition);
                else if (ruleCondition.BaseValue.Type == ConditionType.Condition)
                    rule.RuleConditions.Add(ruleCondition);
                else
                    throw new ArgumentOutOfRangeException("BaseValue.Type");
            }

            // This is reached only after every condition row has been converted and sorted.
            facade.AddToCache(rule);
            return rule;
        }

        protected override List<IDbDataParameter> GetParameters(Rule item)
        {
            return new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarString, item.Name),
                item.Scenario != null ? MySqlQueryHelper.CreateParam("id_scenario", MySqlDbType.Int32, item.Scenario.Id)
                    : MySqlQueryHelper.CreateParam("id_scenario", MySqlDbType.Int32, DBNull.Value),
            };
        }

        protected override Rule FillObject(DataRow row, IDbConnection connection)
        {
            return FillRule(row, connection, facade);
        }
    }

}
