/*
 * Maps cluster sets to and from the "clusterset" table. Reading a row builds the set, resolves its
 * scenario and optional default fraction through the facade, caches the set, then loads each of
 * its clusters by id. Update and Insert write the set's own row first, then save every cluster it
 * holds on the same connection. A separate query lists cluster set names by scenario name.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Database.MySql;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Waste;
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Database;
using static MySql.Data.MySqlClient.MySqlDbType;
using zalnetec.awm.Planning.Scenarios;

namespace zalnetec.awm.Database.Brokers
{
    public class ClusterSetBroker : PrisatraBroker<ClusterSet>
    {
        public ClusterSetBroker(PrisatraDatabaseFacade facade) : base(facade, "clusterset", false, true)
        {
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;
            // These names match the five parameters that GetParameters builds; "id" is not among
            // them.
            TableColumns = ["name", "id_scenario", "is_synchronized", "fraction_id", "effective_date"];
        }

        protected override ClusterSet FillObject(DataRow row, IDbConnection connection)
        {
            ClusterSet result = new()
            {
                Id = (int)row["id"],
                Name = row.GetString("name"),
                Scenario = facade.Get<Scenario>(connection, (int)row["id_scenario"]),
                DefaultFraction = row["fraction_id"].Equals(DBNull.Value) ? null : facade.Get<Fraction>(connection, row.GetInt("fraction_id")),
                IsSynchronized = row.GetBool("is_synchronized")
            };
            // A NULL effective_date leaves EffectiveDate at whatever value a new ClusterSet starts
            // with.
            if (!row["effective_date"].Equals(DBNull.Value))
            {
                result.EffectiveDate = row.GetValidDateOrNow("effective_date");
            }
            // The set is cached before any of its clusters are fetched, so it is already in the
            // cache while those loads run.
            facade.AddToCache(result);
            List<Cluster> clusters = [];
            List<int> clusterIds = [];
            // All ids are collected and the reader is disposed before any cluster is loaded,
            // because MySQL allows only one open reader per connection and facade.Get runs its own
            // queries on this connection.
            using (IDataReader readerClustersIds = MySqlQueryHelper.SelectMany(connection, "cluster", "id_clusterset", result.Id, ["id"], ["name"]).ExecuteReader())
            {
                while (readerClustersIds.Read())
                {
                    clusterIds.Add((int)readerClustersIds["id"]);
                }
            }
            foreach (int clusterId in clusterIds)
            {
                Cluster cluster = facade.Get<Cluster>(connection, clusterId);
                clusters.Add(cluster);
            }
            // A set with no cluster rows ends up with an empty Clusters list.
            result.Clusters.AddRange(clusters);
            return result;
        }

        protected void Update(IDbConnection connection, ClusterSet item)
        {
            // The set's row is written before its clusters are saved.
            base.Update(connection, [item]);
            foreach (Cluster cluster in item.Clusters)
            {
                facade.Save(connection, cluster);
            }
        }

        protected void Insert(IDbConnection connection, ClusterSet item)
        {
            base.Insert(connection, [item]);
            foreach (Cluster cluster in item.Clusters)
            {
                facade.Save(connection, cluster);
            }
        }

        /// <summary>
        /// is_synchronized is sent as an Int32 built from the bool.
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(ClusterSet item)
        {
            List<IDbDataParameter> result = new()
            {
                MySqlQueryHelper.CreateParam("name", VarChar, item.Name),
                MySqlQueryHelper.CreateParam("id_scenario", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Scenario.Id),
                MySqlQueryHelper.CreateParam("is_synchronized", MySql.Data.MySqlClient.MySqlDbType.Int32, item.IsSynchronized),
                MySqlQueryHelper.CreateParam("effective_date", MySql.Data.MySqlClient.MySqlDbType.DateTime, item.EffectiveDate)
            };
            if (item.DefaultFraction != null)
            {
                result.Add(MySqlQueryHelper.CreateParam("fraction_id", MySql.Data.MySqlClient.MySqlDbType.Int32, item.DefaultFraction.Id));
            }
            else
            {
                // Without a default fraction, fraction_id is written as NULL, so saving clears any
                // earlier value.
                result.Add(MySqlQueryHelper.CreateParam("fraction_id", MySql.Data.MySqlClient.MySqlDbType.Int32, DBNull.Value));
            }
            return result;
        }

        /// <summary>
        /// The join matches on the scenario's name, so two scenarios with the same name contribute
        /// names from both. If nothing matches, the result is an empty list.
        /// </summary>
        public List<string> GetClusterSetNamesForScenario(IDbConnection connection, string scenarioName)
        {
            List<string> result = [];
            using (IDbCommand command = connection.CreateCommand())
            {
                command.Parameters.Add(MySqlQueryHelper.CreateParam("?name", VarChar, scenarioName));
                command.CommandText = "SELECT cs.name AS name FROM clusterset AS cs INNER JOIN scenario AS s ON s.id = cs.id_scenario WHERE s.name = ?name";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(reader.GetString("name"));
                    }
                }
            }
            return result;
        }
    }
}
