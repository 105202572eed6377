/*
 * Maps condition_value rows to ConditionValue objects and back. The static FillConditionValue is
 * called both by FillObject and by ConditionBroker.FillCondition. GetParameters writes name,
 * id_condition and value, taking id_condition from the value's Condition back-reference. Only
 * ConditionBroker.FillCondition sets that reference.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using zalnetec.awm.RuleEngine.Models;
using Zalnetec.Library.Database;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// Broker for condition_value rows, each belonging to one condition.
    /// </summary>
    public class ConditionValueBroker : PrisatraBroker<ConditionValue>
    {
        public ConditionValueBroker(PrisatraDatabaseFacade facade) : base(facade, "condition_value", false, false)
        {
            // Each name here has a matching parameter in GetParameters.
            TableColumns = new string[] { "name", "id_condition", "value" };
        }

        /// <summary>
        /// Fills only id, name and value. The owning Condition stays null until
        /// ConditionBroker.FillCondition sets it.
        /// </summary>
        public static ConditionValue FillConditionValue(DataRow row, IDbConnection connection, IFacade facade)
        {
            return new ConditionValue() { Id = row.GetInt("id"), Name = row.GetString("name"), Value = row.GetString("value") };
        }

        protected override List<IDbDataParameter> GetParameters(ConditionValue item)
        {
            return new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name),
                item.Condition != null ? MySqlQueryHelper.CreateParam("id_condition", MySqlDbType.Int32, item.Condition.Id) : MySqlQueryHelper.CreateParam("id_condition", MySqlDbType.Int32, DBNull.Value),
                MySqlQueryHelper.CreateParam("value", MySqlDbType.VarChar, item.Value),
            };
        }

        protected override ConditionValue FillObject(DataRow row, IDbConnection connection)
        {
            // Rows loaded directly through this broker come back without their Condition.
            return FillConditionValue(row, connection, this.facade);
        }
    }
}
