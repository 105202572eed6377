/*
 * Saves and loads Scenario objects in the "scenario" table, keeping all creation parameters in one
 * XML text column through DatabaseScenarioParametersRepresentation. Saving a batch works item by
 * item on one connection: the referenced road network first, then the scenario row, then its
 * cluster sets, then its scenario links. Loading runs the other way. FillObject rebuilds the
 * parameters from the XML, resolves the referenced entities from the facade cache, loads the road
 * network, all cluster sets with their clusters and assignments, and the rules; Get then attaches
 * the scenario links. Further queries list scenario names per road network, a scenario's road
 * network name, and the scenarios and tours that touch an arc.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Xml;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.RuleEngine.Models;
using Rule = zalnetec.awm.RuleEngine.Models.Rule;
using zalnetec.awm.RuleEngine.Prioritization.Enum;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.Management;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Brokers
{
    public class ScenarioBroker : PrisatraBroker<Scenario>
    {
        /// <summary>
        /// Serializable shape written by XmlService into the "parameters" column. Regions,
        /// fractions and collection point types are stored only as id lists, and FillObject maps
        /// them back to objects through the facade cache.
        /// </summary>
        [Serializable]
        public class DatabaseScenarioParametersRepresentation
        {
            public string Rhythms { get; set; }

            public string CollectionsPerYear { get; set; }

            public bool HasVats { get; set; }
            public bool NoVats { get; set; }

            /// <summary>
            /// These lists start out empty, so GetParameters can append ids without a null check.
            /// </summary>
            public List<int> RegionIds { get; set; } = new List<int>();

            public List<int> FractionIds { get; set; } = new List<int>();

            public List<int> CollectionPointTypeIds { get; set; } = new List<int>();

            public string Groups { get; set; }

            public string BinGroups { get; set; }

            public double SearchRadiusForArtificialNodes { get; set; }

            public double SearchRadiusForExistingNodes { get; set; }

            public double SearchRadiusForNeighboursOfArtificialNodes { get; set; }

            /// <summary>
            /// A value of zero or below counts as unset; GetParameters and FillObject both replace
            /// it with the default.
            /// </summary>
            public PrioritizationVariants FirstPrioritization { get; set; }
            public PrioritizationVariants SecondPrioritization { get; set; }
        }

        /// <summary>
        /// TableColumns must name exactly the columns that GetParameters creates parameters for, so
        /// the two have to change together. Transactions are enabled for saving and deleting,
        /// because one scenario save writes the scenario row and also road network, cluster set and
        /// link rows.
        /// </summary>
        public ScenarioBroker(PrisatraDatabaseFacade facade)
            : base(facade, "scenario", false, true)
        {
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;
            TableColumns = new[] { "name", "parameters", "id_roadnetwork", "general_specification" };
        }

        /// <summary>
        /// Builds one parameter for each entry in TableColumns. The whole CreationParameters object
        /// is flattened into the XML representation, and referenced entities are reduced to their
        /// ids; for example, regions with ids 4 and 9 become RegionIds [4, 9].
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(Scenario item)
        {
            var parameters = new List<IDbDataParameter>();
            parameters.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name));

            var parameterRepresentation = new DatabaseScenarioParametersRepresentation
            {
                SearchRadiusForArtificialNodes = item.CreationParameters.SearchRadiusForArtificialNodes,
                SearchRadiusForExistingNodes = item.CreationParameters.SearchRadiusForExistingNodes,
                SearchRadiusForNeighboursOfArtificialNodes = item.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes,
                Groups = item.CreationParameters.Groups,
                BinGroups = item.CreationParameters.BinGroups,
                Rhythms = item.CreationParameters.Rhythms,
                CollectionsPerYear = item.CreationParameters.CollectionsPerYear,
                HasVats = item.CreationParameters.HasVats,
                NoVats = item.CreationParameters.NoVats,
            };
            foreach (var region in item.CreationParameters.Regions)
            {
                parameterRepresentation.RegionIds.Add(region.Id);
            }
            foreach (var fraction in item.CreationParameters.Fractions)
            {
                parameterRepresentation.FractionIds.Add(fraction.Id);
            }
            foreach (var collectionPointType in item.CreationParameters.CollectionPointTypes)
            {
                parameterRepresentation.CollectionPointTypeIds.Add(collectionPointType.Id);
            }

            // Zero or a negative value counts as "not set" and is stored as the default. For
            // example, a FirstPrioritization of 0 is written as Neighborhood and a SecondPrioritization of
            // 0 as VatCount, the defaults of ScenarioParameters.
            parameterRepresentation.FirstPrioritization = item.CreationParameters.FirstPrioritization > 0 ? item.CreationParameters.FirstPrioritization : PrioritizationVariants.Neighborhood;
            parameterRepresentation.SecondPrioritization = item.CreationParameters.SecondPrioritization > 0 ? item.CreationParameters.SecondPrioritization : PrioritizationVariants.VatCount;

            // The XML text produced here is what FillObject parses back with XmlService.Read, so
            // any property added to the representation travels with it.
            parameters.Add(MySqlQueryHelper.CreateParam("parameters", MySqlDbType.Text, XmlService.Write(parameterRepresentation)));

            // A scenario without a road network stores SQL NULL in id_roadnetwork, and FillObject
            // checks for DBNull before loading a network.
            if (item.Network != null)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_roadnetwork", MySqlDbType.Int32, item.Network.Id));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_roadnetwork", MySqlDbType.Int32, DBNull.Value));
            }
            parameters.Add(MySqlQueryHelper.CreateParam("general_specification", MySqlDbType.Text, item.GeneralSpecification));

            return parameters;
        }

        /// <summary>
        /// Re-points every scenario row that references the source road network to the target one
        /// in a single UPDATE. For example, source 3 and target 7 turn each id_roadnetwork of 3
        /// into 7. Scenario objects already in memory or in the cache are not changed.
        /// </summary>
        public void MoveScenarioTo(IDbConnection connection, int idSourceRoadNetwork, int idTargetRoadNetwork)
        {
            MySqlQueryHelper.Execute(connection, "UPDATE {0} SET {1} = '{2}' WHERE {1} = '{3}';", "scenario", "id_roadnetwork", idTargetRoadNetwork, idSourceRoadNetwork);
        }

        /// <summary>
        /// Passes a single item straight to the base insert. Unlike the collection overload, it
        /// does not save the road network, cluster sets or links.
        /// </summary>
        protected void Insert(IDbConnection connection, Scenario item)
        {
            base.Insert(connection, new List<Scenario>() { item });
        }

        /// <summary>
        /// The order for each item matters. The network is saved first because GetParameters reads
        /// item.Network.Id for id_roadnetwork. The scenario row comes next, and only then its
        /// cluster sets and links, which refer to the scenario.
        /// </summary>
        protected override void Insert(IDbConnection connection, IReadOnlyCollection<Scenario> items)
        {
            foreach (var item in items)
            {
                if (item.Network != null)
                {
                    facade.Save<RoadNetwork>(connection, item.Network);
                }

                base.Insert(connection, new List<Scenario>() { item });
                facade.Save(connection, item.Clusterings.ToList());
                SaveLinks(connection, item);
            }
        }

        /// <summary>
        /// Writes only the scenario row of one item, whether or not it is dirty, and skips the
        /// network, cluster sets and links.
        /// </summary>
        protected void Update(IDbConnection connection, Scenario item)
        {
            base.Update(connection, new List<Scenario>() { item });
        }

        /// <summary>
        /// For each item, the road network is saved whenever one is set. The scenario row is
        /// rewritten only when IsDirty is set, and cluster sets and links only when
        /// HasDirtyComponents is set. So a scenario whose row is clean but whose clusters changed
        /// touches only the component tables.
        /// </summary>
        protected override void Update(IDbConnection connection, IReadOnlyCollection<Scenario> items)
        {
            foreach (var item in items)
            {
                if (item.Network != null)
                {
                    facade.Save<RoadNetwork>(connection, item.Network);
                }

                if (item.IsDirty)
                {
                    base.Update(connection, new List<Scenario>() { item });
                }

                if (item.HasDirtyComponents)
                {
                    // Before saving, this deletes clusterset rows of this scenario that are no
                    // longer in item.Clusterings. Sets removed in memory therefore disappear from
                    // the table, and the remaining ones are saved afterwards.
                    OrphanHelper.DeleteOrphans(connection, "clusterset", item.Clusterings, new[] { "id_scenario" }, new[] { item.Id });

                    facade.Save(connection, item.Clusterings.ToList());
                    SaveLinks(connection, item);
                }
            }
        }

        /// <summary>
        /// Builds a scenario from one row in this order: XML parameters, cached lookups, road
        /// network, cluster sets, cache registration, rules. Fractions, regions and collection
        /// point types are taken only from the facade cache, and ids not found there are dropped
        /// without notice. For example, FractionIds [2, 5] with only 2 cached gives one fraction,
        /// so those entities must be cached before scenarios are loaded.
        /// </summary>
        protected override Scenario FillObject(DataRow row, IDbConnection connection)
        {
            Scenario scenario = new Scenario();
            scenario.Id = (int)row["id"];
            scenario.Name = row.GetString("name");
            scenario.GeneralSpecification = row.GetString("general_specification");
            // XmlService.Read returns an object, and the "as" cast turns it into the
            // representation type.
            var parameters = XmlService.Read(typeof(DatabaseScenarioParametersRepresentation), (string)row["parameters"]) as DatabaseScenarioParametersRepresentation;
            scenario.CreationParameters.SearchRadiusForExistingNodes = parameters.SearchRadiusForExistingNodes;
            scenario.CreationParameters.SearchRadiusForArtificialNodes = parameters.SearchRadiusForArtificialNodes;
            scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes = parameters.SearchRadiusForNeighboursOfArtificialNodes;
            scenario.CreationParameters.Groups = parameters.Groups;
            scenario.CreationParameters.BinGroups = parameters.BinGroups;
            scenario.CreationParameters.Rhythms = parameters.Rhythms;
            scenario.CreationParameters.CollectionsPerYear = parameters.CollectionsPerYear;
            scenario.CreationParameters.HasVats = parameters.HasVats;
            scenario.CreationParameters.NoVats = parameters.NoVats;
            // A stored value of zero or below keeps the default that the new Scenario's
            // CreationParameters already holds, instead of overwriting it with an unset value.
            scenario.CreationParameters.FirstPrioritization = parameters.FirstPrioritization > 0 ? parameters.FirstPrioritization : scenario.CreationParameters.FirstPrioritization;
            scenario.CreationParameters.SecondPrioritization = parameters.SecondPrioritization > 0 ? parameters.SecondPrioritization : scenario.CreationParameters.SecondPrioritization;

            var fractions = new List<Fraction>();
            foreach (var fractionId in parameters.FractionIds)
            {
                var fraction = facade.GetFromCache<Fraction>(fractionId);
                if (fraction != null)
                {
                    fractions.Add(fraction);
                }
            }

            var regions = new List<GeographicRegion>();
            foreach (var regionId in parameters.RegionIds)
            {
                var region = facade.GetFromCache<GeographicRegion>(regionId);
                if (region != null)
                {
                    regions.Add(region);
                }
            }

            var collectionPointTypes = new List<CollectionPointType>();
            foreach (var collectionPointTypeId in parameters.CollectionPointTypeIds)
            {
                var collectionPointType = facade.GetFromCache<CollectionPointType>(collectionPointTypeId);
                if (collectionPointType != null)
                {
                    collectionPointTypes.Add(collectionPointType);
                }
            }

            // The three lists are replaced by new BindingList instances, not filled in place.
            scenario.CreationParameters.CollectionPointTypes =
                new BindingList<CollectionPointType>(collectionPointTypes);
            scenario.CreationParameters.Fractions = new BindingList<Fraction>(fractions);
            scenario.CreationParameters.Regions = new BindingList<GeographicRegion>(regions);

            // A NULL id_roadnetwork leaves scenario.Network unset. Otherwise the network is
            // fetched through the facade, and if that instance has unsaved changes (IsDirty or
            // HasDirtyComponents), the whole load stops with a DatabaseException. A scenario is
            // therefore never attached to a network that differs from the stored one.
            if (!DBNull.Value.Equals(row["id_roadnetwork"]))
            {
                var network = facade.Get<RoadNetwork>(connection, (int)row["id_roadnetwork"]);
                if (network.IsDirty || network.HasDirtyComponents)
                {
                    this.GetLogger().Info("Cannot load the scenario because the referenced roadnetwork is dirty");
                    throw new DatabaseException(
                        "Das Planungsprojekt kann nicht geladen werden, da das verwendete Streckennetz noch nicht gespeicherte Änderungen beinhaltet", null);
                }

                scenario.Network = network;
            }

            // The cluster sets are loaded before the scenario is put into the cache. The scenario
            // is cached before its rules are read.
            scenario.Clusterings = new BindingList<ClusterSet>(GetClusterSetsOfScenario(connection, scenario));
            facade.AddToCache(scenario);

            // Each rule row of this scenario is turned into a Rule by RuleBroker.FillRule on the
            // same connection.
            scenario.Rules = new BindingList<Rule>();
            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM rule WHERE id_scenario = {scenario.Id}";
            var adapter = new MySqlDataAdapter((MySqlCommand)cmd);
            DataSet data = new DataSet();
            adapter.Fill(data);
            foreach (DataRow currentrow in data.Tables[0].Rows)
            {
                scenario.Rules.Add(RuleBroker.FillRule(currentrow, connection, facade));
            }

            // Only after all rules exist are they, their constraints and their conditions marked
            // as not dirty, so a freshly loaded scenario reports no rule changes. Constraints and
            // conditions are compiled last.
            foreach (var rule in scenario.Rules)
            {
                rule.MarkAsNotDirty();
                foreach (var constraint in rule.RuleConstraints)
                {
                    constraint.MarkAsNotDirty();
                }
                foreach (var condition in rule.RuleConditions)
                {
                    condition.MarkAsNotDirty();
                }
                rule.CompileConstraints();
                rule.CompileConditions();
            }

            return scenario;
        }

        /// <summary>
        /// Maps each scenario name to labels of the tours whose clusters contain a collection point
        /// that the scenario links to the given arc. The method opens its own connection. A
        /// scenario whose matching clusters have no tour still gets a key with an empty list,
        /// because the LEFT JOIN leaves tName and tId NULL. Scenarios sharing a name fall under one
        /// key.
        /// </summary>
        public Dictionary<string, List<string>> GetScenariosAndClustersByArc(Arc arc)
        {
            var mappings = new Dictionary<string, List<string>>();
            using (var dbConnection = facade.GetConnection(true))
            {
                var selectCommand = new MySqlCommand(@"SELECT DISTINCT s.name as sName, t.name as tName, t.id as tId 
                                    FROM scenario s 
                                    INNER JOIN scenario_link sl ON s.id = sl.id_scenario AND sl.id_arc = ?id_arc 
                                    INNER JOIN clusterset cs ON cs.id_scenario = s.id
                                    INNER JOIN cluster c ON c.id_clusterset = cs.id
                                    INNER JOIN cluster_collectionpoint ccp ON ccp.id_cluster = c.id AND ccp.id_collectionpoint = sl.id_collectionpoint
                                    LEFT JOIN tour t ON t.id = c.id_tour", dbConnection as MySqlConnection);

                // Binds the ?id_arc placeholder used in the scenario_link join condition.
                selectCommand.Parameters.Add(MySqlQueryHelper.CreateParam("id_arc", MySqlDbType.Int32, arc.Id));

                using (var r = selectCommand.ExecuteReader())
                {
                    while (r.Read())
                    {
                        string sName = (string)r["sName"];
                        if (!mappings.ContainsKey(sName))
                        {
                            mappings.Add(sName, new List<string>());
                        }
                        // A tour row that exists but has a NULL name is labelled by its id; for
                        // example, tour 12 gives "ID = 12 (Keine Tour)".
                        if (!DBNull.Value.Equals(r["tName"]))
                        {
                            mappings[sName].Add((string)r["tName"]);
                        }
                        else if (!DBNull.Value.Equals(r["tId"]))
                        {
                            mappings[sName].Add("ID = " + ((int)r["tId"]) + " (Keine Tour)");
                        }
                    }
                }
            }
            return mappings;
        }

        /// <summary>
        /// Loads every cluster set of the scenario with one joined query. The joins return one row
        /// per combination of set, cluster, collection point assignment, cluster type, tariff and
        /// bin type. The loop relies on ORDER BY cs.id, c.id, which keeps the rows of one set and
        /// one cluster together: a new set or cluster begins whenever the id changes from the
        /// previous row. Only then are pending assignments handed to the finished cluster.
        /// </summary>
        private IList<ClusterSet> GetClusterSetsOfScenario(IDbConnection connection, Scenario scenario)
        {
            var sw = Stopwatch.StartNew();
            var resultList = new List<ClusterSet>();
            using (var sel = connection.CreateCommand())
            {
                // In the format string, {0} to {8}, {10} and {11} are column and table names. {9}
                // is the provider's placeholder for the id_scenario parameter added right after.
                sel.CommandText = string.Format(@"SELECT 
                        cs.{0} AS csID, cs.{1} AS csName, cs.effective_date as csEffectiveDate, cs.is_synchronized AS csIsSynchronized, cs.{2} AS csLastChange, 
                        cs.{11} AS csFractionId,
                        c.{0} AS cID, c.{10} AS cIdTour, c.{2} AS cLastChange,
                            c.*,
                        ccp.*,
                        ccpt.id_collectionpoint_type as ccpt_id_collection_point_type,
                        cct.collection_tariff_id as cct_collection_tariff_id,
                        cbt.type_id as cbt_type_id

                FROM 			
                                {3}	    AS cs
                    LEFT JOIN 	{4}		AS c
                        ON 		c.{5} = cs.{0}
                    LEFT JOIN	{6}	    AS ccp
                        ON		ccp.{7} = c.{0}
                    LEFT JOIN cluster_collectionpoint_type as ccpt ON c.id = ccpt.id_cluster
                    LEFT JOIN cluster_collection_tariff as cct ON c.id = cct.cluster_id
                    LEFT JOIN cluster_bin_type as cbt ON c.id = cbt.cluster_id

                WHERE cs.{8} = {9}
                ORDER BY cs.{0}, c.{0};", "id", "name", "last_change", "clusterset", "cluster", "id_clusterset", "cluster_collectionpoint", "id_cluster", "id_scenario", sel.Param("id_scenario"), "id_tour", "fraction_id");

                sel.Parameters.Add(sel.CreateParameter("id_scenario", DbType.Int32, scenario.Id));
                var dataAdapter = sel.CreateDataAdapter();
                ((MySqlDataAdapter)dataAdapter).SelectCommand.CommandTimeout = 40000;
                var data = new DataSet();
                dataAdapter.Fill(data);
                // Parent and follow-up links are stored as ids here and resolved after all rows
                // are read, because the target cluster may come later in the result.
                var followUpMapping = new Dictionary<int, int>();
                var parentMapping = new Dictionary<int, int>();
                ClusterSet set = null;
                Cluster cluster = null;
                // Collects the collection point assignments of the current cluster until its rows
                // end; they are then passed to cluster.Add in one call.
                var cpa = new List<ClusterCollectionPointAssignment>();

                foreach (DataRow r in data.Tables[0].Rows)
                {
                    var id = (int)r["csID"];

                    // When the set id changes, the previous set's last cluster is finished first:
                    // its assignments are added, notifications are turned back on and the events
                    // are raised. Resetting cluster to null makes the next cluster row start a
                    // fresh cluster even if its id equals the old one.
                    if (set == null || set.Id != id)
                    {
                        if (cluster != null)
                        {
                            cluster.Add(cpa);
                            cluster.IsPropertyChangedNotificationEnabled = true;
                            cluster.RaisePropertyChangedEvents();
                        }
                        cluster = null;
                        cpa = new List<ClusterCollectionPointAssignment>();

                        set = new ClusterSet() { Id = id, Scenario = scenario };
                        resultList.Add(set);
                        set.Name = r.GetString("csName");
                        set.IsSynchronized = r.GetBool("csIsSynchronized");
                        set.LastChange = r.GetValidDateOrNow("csLastChange");

                        if (!DBNull.Value.Equals(r["csEffectiveDate"]))
                        {
                            set.EffectiveDate = r.GetValidDateOrNow("csEffectiveDate");
                        }

                        var fractionId = r.GetInt("csFractionId");

                        // A fraction id of -1 leaves DefaultFraction unset.
                        if (fractionId != -1)
                        {
                            set.DefaultFraction = facade.Get<Fraction>(connection, fractionId);
                        }
                    }

                    // A NULL cID means the LEFT JOIN found no cluster, so the set stays empty.
                    if (!DBNull.Value.Equals(r["cID"]))
                    {
                        var clusterId = (int)r["cID"];
                        if (cluster == null || cluster.Id != clusterId)
                        {
                            if (cluster != null)
                            {
                                cluster.Add(cpa);
                                cluster.IsPropertyChangedNotificationEnabled = true;
                                cluster.RaisePropertyChangedEvents();
                            }
                            cpa = new List<ClusterCollectionPointAssignment>();
                            // Property change notifications stay off while the many fields are
                            // filled. They are turned on and raised once when the cluster's rows
                            // are complete.
                            cluster = new Cluster() { Id = clusterId, IsPropertyChangedNotificationEnabled = false };
                            set.Clusters.Add(cluster);

                            // Address info updates stay off during loading. The linking pass after
                            // the loop turns them on and calls UpdateClusterAddressInfo once per
                            // cluster.
                            cluster.AllowUpdateClusterAddressInfo = false;
                            cluster.LastChange = r.GetValidDateOrNow("cLastChange");
                            cluster.FirstFractionStaticWeight = r.GetDouble("static_weight_first_fraction");
                            cluster.FirstFractionAlternativeDensityCompressed =
                                r.GetDouble("first_fraction_alternative_density_compressed");
                            cluster.FirstFractionWeightCalculationType =
                                (WeightCalculationType)r.GetInt("first_fraction_weight_calculation_type");

                            // The color column holds a packed ARGB integer, which Color.FromArgb
                            // unpacks.
                            cluster.Color = Color.FromArgb(r.GetInt("color"));
                            cluster.AvgSpeedApproach = r.GetDouble("avg_speed_approach");
                            cluster.AvgSpeedCollection = r.GetDouble("avg_speed_collection");
                            cluster.AvgSpeedConnection = r.GetDouble("avg_speed_connection");
                            cluster.AvgSpeedDumpDriving = r.GetDouble("avg_speed_dump_driving");
                            cluster.AvgSpeedDump = r.GetDouble("avg_speed_dump");
                            cluster.AvgSpeedReturn = r.GetDouble("avg_speed_return");
                            // These two columns are unboxed directly to short, so the provider
                            // must return them as Int16, or the cast throws.
                            cluster.ConnectionsOverhead = (short)r["connections_overhead"];
                            cluster.DumpDuration = (short)r["dump_duration"];
                            cluster.DumpAtEnd = r.GetInt("dump_at_end") == 1;
                            cluster.StartWeight = r.GetDouble("start_weight");
                            cluster.AllowOverloadVehicle = r.GetBool("allow_overload");
                            cluster.DumpZone = r.GetDouble("dump_zone");
                            cluster.MinimumConnectionLength = r.GetDouble("minimum_connection_length");
                            cluster.UseCollectionPointServiceTime = r.GetInt("use_collectionpoint_servicetime") == 1;
                            cluster.UseBinServiceTime = r.GetInt("use_bin_servicetime") == 1;
                            cluster.UseBinAlternativeServiceTime = r.GetInt("use_bin_alternative_servicetime") == 1;
                            cluster.SequenceNumber = r.GetInt("sequence");
                            cluster.UseCustomSpeeds = r.GetInt("use_custom_speeds") == 1;
                            cluster.Comment = r.GetString("comment");
                            cluster.LoadingPercentage = r.GetDouble("loading_percentage");
                            cluster.AutoOptimizationLocked = r.GetInt("auto_optimization_locked") == 1;
                            cluster.IsFlashLightningSpeedModeOn = r.GetInt("is_flash_lightning_speed_mode_on") == 1;
                            cluster.ProvisionQuota = r.GetDouble("provision_quota");
                            cluster.NrOfLoaders = (Loaders)r.GetInt("loaders");
                            cluster.HardCategoryFilter = r.GetString("hard_category_filter");
                            cluster.UseBinCollectionTime = r.GetInt("use_bin_collectiontime") == 1;

                            cluster.GroupName = !DBNull.Value.Equals(r["groupname"]) ? r.GetString("groupname") : "";
                            cluster.CollectionsPerYear = !DBNull.Value.Equals(r["collections_per_year"])
                                ? r.GetString("collections_per_year")
                                : "";
                            cluster.BreakDuration1 =
                                !DBNull.Value.Equals(r["break_duration1"]) ? r.GetInt("break_duration1") : 0;
                            // break_time1 and start_time are stored in minutes; for example, 390
                            // becomes a TimeSpan of 6:30. NULL becomes zero.
                            cluster.BreakTime1 = !DBNull.Value.Equals(r["break_time1"])
                                ? TimeSpan.FromMinutes(r.GetDouble("break_time1"))
                                : TimeSpan.Zero;
                            cluster.StartTime = !DBNull.Value.Equals(r["start_time"])
                                ? TimeSpan.FromMinutes(r.GetDouble("start_time"))
                                : TimeSpan.Zero;
                            // OptimizationBegin is set only when both coordinates are present. If
                            // one is NULL, it stays unset.
                            if (!DBNull.Value.Equals(r["optimization_begin_latitude"])
                                && !DBNull.Value.Equals(r["optimization_begin_longitude"]))
                            {
                                cluster.OptimizationBegin =
                                    new Zennetia.SyraLor.LatLon(r.GetDouble("optimization_begin_latitude"),
                                        r.GetDouble("optimization_begin_longitude"));
                            }

                            if (!r["id_staff_drop_off_location"].Equals(DBNull.Value))
                            {
                                cluster.StaffDropOffLocation = facade.Get<VehicleLocation>(connection,
                                    r.GetInt("id_staff_drop_off_location"));
                            }

                            if (!r["id_tour"].Equals(DBNull.Value))
                            {
                                cluster.Tour = facade.Get<Tour>(connection, r.GetInt("id_tour"));
                            }

                            if (!r["id_vehicle"].Equals(DBNull.Value))
                            {
                                cluster.Vehicle = facade.Get<Vehicle>(connection, (int)r["id_vehicle"]);
                            }

                            if (!r["bin_groups"].Equals(DBNull.Value))
                            {
                                cluster.BinGroupFilter = r["bin_groups"].ToString();
                            }

                            if (!r["use_bag_type_kind"].Equals(DBNull.Value))
                            {
                                cluster.UseBagTypeKind = r["use_bag_type_kind"].ToString().ToInt() == 1;
                            }

                            if (!r["use_bin_type_kind"].Equals(DBNull.Value))
                            {
                                cluster.UseBinTypeKind = r["use_bin_type_kind"].ToString().ToInt() == 1;
                            }

                            // Dictionary.Add is reached once per cluster, because a cluster's rows
                            // are contiguous and this block runs only when a new cluster starts.
                            if (!r["follow_up_cluster_id"].Equals(DBNull.Value))
                            {
                                var followUpClusterId = r.GetInt("follow_up_cluster_id");
                                followUpMapping.Add(cluster.Id, followUpClusterId);
                            }
                            if (!r["parent_id"].Equals(DBNull.Value))
                            {
                                var parentId = r.GetInt("parent_id");
                                parentMapping.Add(cluster.Id, parentId);
                            }
                            // The route is loaded right away for each cluster; the linking pass
                            // later marks it as not dirty.
                            cluster.Route = ((PrisatraDatabaseFacade)(object)facade).GetRoute(connection, cluster.Id);
                        }
                    }

                    // Collection points come only from the cache, and uncached ids are skipped.
                    // The Contains check removes duplicates created by the type, tariff and bin
                    // type joins. For example, a cluster with 2 types and 3 tariffs returns each
                    // of its points 6 times, but gets one assignment per point. selected_intervals
                    // is parsed into a list of integers.
                    if (!DBNull.Value.Equals(r["id_collectionpoint"]))
                    {
                        var collectionPointId = (int)r["id_collectionpoint"];
                        var selectedIntervalsString = r.GetString("selected_intervals");
                        var point = facade.GetFromCache<CollectionPoint>(collectionPointId);
                        if (point != null)
                        {
                            if (!cpa.Select(c => c.Point).Contains(point))
                            {
                                cpa.Add(new ClusterCollectionPointAssignment
                                {
                                    Point = point,
                                    Cluster = cluster,
                                    SelectedIntervals = selectedIntervalsString.ToIntList()
                                });
                            }
                        }
                    }

                    // Types, tariffs and bin types are also repeated across joined rows, so each
                    // is added to the current cluster only once.
                    if (!DBNull.Value.Equals(r["ccpt_id_collection_point_type"]))
                    {
                        var item = facade.GetFromCache<CollectionPointType>(
                            r.GetInt("ccpt_id_collection_point_type"));
                        if (cluster != null && !cluster.CollectionPointTypes.Contains(item))
                        {
                            cluster.CollectionPointTypes.Add(item);
                        }
                    }

                    if (!DBNull.Value.Equals(r["cct_collection_tariff_id"]))
                    {
                        var item = facade.GetFromCache<CollectionTariff>(
                            r.GetInt("cct_collection_tariff_id"));
                        if (cluster != null && !cluster.CollectionTariffs.Contains(item))
                        {
                            cluster.CollectionTariffs.Add(item);
                        }
                    }

                    if (!DBNull.Value.Equals(r["cbt_type_id"]))
                    {
                        var item = facade.GetFromCache<BinType>(
                            r.GetInt("cbt_type_id"));
                        if (cluster != null && !cluster.BinTypes.Contains(item))
                        {
                            cluster.BinTypes.Add(item);
                        }
                    }


                }
                // The last cluster has no following row to trigger its flush, so its assignments
                // and notifications are handled here.
                if (cluster != null)
                {
                    cluster.Add(cpa);
                    cluster.IsPropertyChangedNotificationEnabled = true;
                    cluster.RaisePropertyChangedEvents();
                }

                // Links
                var clusterLookup = resultList.SelectMany(x => x.Clusters).ToDictionary(clusterItem => clusterItem.Id);

                // The lookup covers the clusters of all sets, so a parent or follow-up can sit in
                // a different set of the same scenario. Ids that point outside this scenario's
                // clusters are left unlinked.
                foreach (var result in resultList)
                {
                    foreach (var c in result.Clusters)
                    {
                        // Link parent
                        if (parentMapping.TryGetValue(c.Id, out int parentId) && clusterLookup.TryGetValue(parentId, out Cluster parent))
                        {
                            c.Parent = parent;
                        }

                        // Link follow-up
                        if (followUpMapping.TryGetValue(c.Id, out int followUpId) && clusterLookup.TryGetValue(followUpId, out Cluster followUp))
                        {
                            c.FollowUpCluster = followUp;
                        }

                        // After linking, each cluster is marked as not dirty so that the load
                        // itself does not count as a change. LastModification is set to
                        // DateTime.MaxValue, and the address info is computed now that updates are
                        // allowed again.
                        c.MarkAsNotDirty();
                        c.LastModification = DateTime.MaxValue;
                        c.AllowUpdateClusterAddressInfo = true;
                        c.UpdateClusterAddressInfo();
                        if (c.Route != null)
                        {
                            c.Route.MarkAsNotDirty();
                        }
                    }
                    result.MarkAsNotDirty();
                }

                // Clusters and sets go into the cache only after they are fully built and linked.
                facade.AddToCache<Cluster>(resultList.SelectMany(x => x.Clusters).ToList());
                facade.AddToCache<ClusterSet>(resultList.ToList());
            }
            sw.Stop();
            return resultList;
        }

        /// <summary>
        /// Deletes this scenario's link rows whose ids are not held by any in-memory link, then
        /// saves all in-memory links. For example, rows 1, 2 and 3 in the table with in-memory
        /// links 2 and a new one without an id: rows 1 and 3 are deleted, row 2 is saved, and the
        /// new link is saved too. If no in-memory link has an id, every link row of the scenario is
        /// deleted first.
        /// </summary>
        private void SaveLinks(IDbConnection connection, Scenario scenario)
        {
            var alreadyHandledLinks = new List<int>();
            foreach (var link in scenario.GetLinks())
            {
                if (link.HasId)
                {
                    alreadyHandledLinks.Add(link.Id);
                }
            }

            var deleteDbCmd = connection.CreateCommand();
            if (alreadyHandledLinks.Count == 0)
            {
                deleteDbCmd.CommandText = $"DELETE FROM scenario_link WHERE id_scenario = {scenario.Id}";
            }
            else
            {
                deleteDbCmd.CommandText = $"DELETE FROM scenario_link WHERE id_scenario = {scenario.Id} AND id NOT IN ({string.Join(",", alreadyHandledLinks.ToArray())})";
            }

            var count = deleteDbCmd.ExecuteNonQuery();
            this.GetLogger().InfoFormat("Deleted {0} orphan scenario links", count);

            facade.Save(connection, scenario.GetLinks().ToList());
        }

        /// <summary>
        /// After the base Get, this attaches the scenario's link rows. Collection points come from
        /// the cache; arcs and nodes are fetched through the facade on the same connection. Only
        /// links whose IsValid is true are added, and a row whose lookup throws is skipped so the
        /// other rows still load.
        /// </summary>
        public override Scenario Get(IDbConnection connection, int id)
        {
            Scenario scenario = base.Get(connection, id);

            if (scenario != null)
            {
                IDbCommand cmd = connection.CreateCommand();
                cmd.CommandText = $"SELECT * FROM scenario_link WHERE id_scenario = {scenario.Id}";
                var adapter = new MySqlDataAdapter((MySqlCommand)cmd);
                DataSet data = new DataSet();
                adapter.Fill(data);
                foreach (DataRow currentrow in data.Tables[0].Rows)
                {
                    try
                    {
                        var link = new ScenarioLink(scenario);
                        link.Id = (int)currentrow["id"];

                        link.CollectionPoint = facade.GetFromCache<CollectionPoint>((int)currentrow["id_collectionpoint"]);

                        if (!currentrow["id_arc"].Equals(DBNull.Value))
                        {
                            link.Arc = facade.Get<Arc>(connection, (int)currentrow["id_arc"]);
                        }

                        if (!currentrow["id_node"].Equals(DBNull.Value))
                        {
                            link.Node = facade.Get<Node>(connection, (int)currentrow["id_node"]);
                        }

                        if (link.IsValid)
                        {
                            scenario.AddLink(link);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return scenario;
        }

        /// <summary>
        /// Loading all scenarios at once is not supported; scenarios are loaded one at a time by id
        /// through Get.
        /// </summary>
        public override List<Scenario> GetAll(IDbConnection connection)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the names of all scenarios on the given road network, sorted by name. The method
        /// opens its own connection.
        /// </summary>
        public IList<string> GetNamesForRoadNetwork(RoadNetwork roadnetwork)
        {
            IList<string> result = new List<string>();
            using (var connection = facade.GetConnection(true))
            using (var reader = MySqlQueryHelper.ExecuteReader($"SELECT name FROM scenario WHERE id_roadnetwork = {roadnetwork.Id} ORDER BY name;", connection))
            {
                while (reader.Read())
                {
                    result.Add((string)reader["name"]);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the name of the scenario's road network. The inner join yields no row when the
        /// scenario does not exist or has no network, and the method then returns an empty string.
        /// </summary>
        public string GetRoadNetworkName(IDbConnection connection, int idScenario)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = $"SELECT rn.name FROM roadnetwork rn INNER JOIN scenario ON rn.id = scenario.id_roadnetwork WHERE scenario.id = {idScenario};";
                using (var r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        return r.GetString(0);
                    }
                }
            }

            return string.Empty;
        }
    }
}
