/*
 * Writes rows into the scenario_link table, each linking a scenario and a collection point to an
 * optional arc and an optional node. Saving goes through the shared broker base, which is set here
 * to use bulk queries and to wrap saves and deletes in transactions. Each read method overridden
 * here throws NotSupportedException, so this broker can only store or remove links and cannot load
 * them.
 */
using Zalnetec.Library.Database.MySql;
using zalnetec.awm.Planning.Scenarios;
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;

using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Brokers
{
    public class ScenarioLinkBroker : PrisatraBroker<ScenarioLink>
    {
        public ScenarioLinkBroker(PrisatraDatabaseFacade facade) : base(facade, "scenario_link", false, true)
        {
            SupportsBulkQuery = true;
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            // The column order matches the order in which GetParameters adds its parameters:
            // scenario, collection point, arc, node.
            TableColumns = new string[] {
                "id_scenario",
                "id_collectionpoint",
                "id_arc",
                "id_node"
            };
        }

        protected override object[] GetValuesArray(ScenarioLink item)
        {
            return new List<object>
            {
                GetValueString(item.Id),
                GetValueString(item.Scenario),
                GetValueString(item.CollectionPoint),
                GetValueString(item.Arc),
                GetValueString(item.Node),
                GetValueString(item.LastChange)
            }.ToArray();
        }

        /// <summary>
        /// Links cannot be read through this broker, so any code that loads scenario links has to
        /// get them some other way.
        /// </summary>
        protected override ScenarioLink FillObject(DataRow row, IDbConnection connection)
        {
            throw new NotSupportedException();
        }

        protected override List<IDbDataParameter> GetParameters(ScenarioLink item)
        {
            var parameters = new List<IDbDataParameter>();

            // Scenario and CollectionPoint are used without a null check, so both must be set
            // before saving, or a NullReferenceException is thrown here.
            parameters.Add(MySqlQueryHelper.CreateParam(("id_scenario").Param(), MySqlDbType.Int32, item.Scenario.Id));
            parameters.Add(MySqlQueryHelper.CreateParam(("id_collectionpoint").Param(), MySqlDbType.Int32, item.CollectionPoint.Id));
            // A missing arc is passed as DBNull so that the column stores SQL NULL. The node below
            // is handled the same way, so a link may carry an arc, a node, both or neither.
            if (item.Arc != null)
            {
                parameters.Add(MySqlQueryHelper.CreateParam(("id_arc").Param(), MySqlDbType.Int32, item.Arc.Id));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam(("id_arc").Param(), MySqlDbType.Int32, DBNull.Value));
            }

            if (item.Node != null)
            {
                parameters.Add(MySqlQueryHelper.CreateParam(("id_node").Param(), MySqlDbType.Int32, item.Node.Id));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam(("id_node").Param(), MySqlDbType.Int32, DBNull.Value));
            }
            return parameters;
        }

        public override ScenarioLink Get(IDbConnection connection, int itemId)
        {
            throw new NotSupportedException();
        }

        public override List<ScenarioLink> GetAll(IDbConnection connection)
        {
            throw new NotSupportedException();
        }
    }
}
