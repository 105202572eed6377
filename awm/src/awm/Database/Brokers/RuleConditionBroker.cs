/*
 * Maps rule_condition rows to RuleCondition objects and back to column parameters.
 * FillRuleCondition resolves the referenced condition and value, builds the object and caches it.
 * FillObject routes the base broker's loads through it, and RuleBroker calls it directly when
 * loading a rule's conditions. GetParameters supplies the values written for the seven columns.
 */
using Zalnetec.Library.Database.MySql;
using zalnetec.awm.RuleEngine.Models;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using Zalnetec.Library.Database;
using zalnetec.awm.RuleEngine.Enum;

namespace zalnetec.awm.Database.Brokers
{
    public class RuleConditionBroker : PrisatraBroker<RuleCondition>
    {
        public RuleConditionBroker(PrisatraDatabaseFacade facade) : base(facade, "rule_condition", false, false)
        {
            // These names are in the same order as the parameters built by GetParameters; the id
            // column is not among them.
            TableColumns = new string[]
            {
                "id_rule", "id_condition", "id_value", "operator", "value", "conclusion", "sequence"
            };
        }

        public static RuleCondition FillRuleCondition(DataRow row, IDbConnection connection, IFacade facade)
        {
            // The condition comes from the shared resources. If it is not found there, the value
            // is loaded by id_value through the facade. Otherwise it is picked from the
            // condition's own values, and is null when no id matches.
            Condition condition = Impl.Instance.Resources.Get<Condition>(row.GetInt("id_condition"));
            ConditionValue value = condition == null
                ? facade.Get<ConditionValue>(connection, row.GetInt("id_value"))
                : condition.Values.FirstOrDefault(c => c.Id == row.GetInt("id_value"));

            // When no condition was found, the constructor gets the enum's default type and
            // BaseValue stays null. Operator and conclusion integers are cast straight to their
            // enums, so a number with no named member still loads without an exception.
            RuleCondition ruleCondition = new RuleCondition(condition?.Type ?? default)
            {
                Id = row.GetInt("id"),
                Operator = (Operator)row.GetInt("operator"),
                Operand = value,
                OperandValue = row.GetString("value"),
                BaseValue = condition,
                Conclusion = (ConditionConclusion)row.GetInt("conclusion"),
                InsertSequence = row.GetInt("sequence")
            };

            // The condition is cached on its own as well as inside its rule.
            facade.AddToCache(ruleCondition);
            return ruleCondition;
        }

        protected override List<IDbDataParameter> GetParameters(RuleCondition item)
        {
            // Missing references become NULL. An operand with a negative Id is also written as
            // NULL, so Id -1 gives a NULL id_value, while Id 0 is written as 0.
            return new List<IDbDataParameter>()
            {
                item.Rule != null ? MySqlQueryHelper.CreateParam("id_rule", MySqlDbType.Int32, item.Rule.Id) 
                    : MySqlQueryHelper.CreateParam("id_rule", MySqlDbType.Int32, DBNull.Value),
                item.BaseValue != null ? MySqlQueryHelper.CreateParam("id_condition", MySqlDbType.Int32, item.BaseValue.Id) 
                    : MySqlQueryHelper.CreateParam("id_condition", MySqlDbType.Int32, DBNull.Value),
                item.Operand != null && item.Operand.Id >= 0 ? MySqlQueryHelper.CreateParam("id_value", MySqlDbType.Int32, item.Operand.Id) 
                    : MySqlQueryHelper.CreateParam("id_value", MySqlDbType.Int32, DBNull.Value),
                MySqlQueryHelper.CreateParam("operator", MySqlDbType.Int32, item.Operator),
                MySqlQueryHelper.CreateParam("value", MySqlDbType.String, item.OperandValue),
                MySqlQueryHelper.CreateParam("conclusion", MySqlDbType.Int32, item.Conclusion),
                MySqlQueryHelper.CreateParam("sequence", MySqlDbType.Int32, item.InsertSequence)
            };
        }

        /// <summary>
        /// Passes the broker's own facade, so the rows it loads are cached through the same facade
        /// that did the loading.
        /// </summary>
        protected override RuleCondition FillObject(DataRow row, IDbConnection connection)
        {
            return FillRuleCondition(row, connection, facade);
        }
    }

}
