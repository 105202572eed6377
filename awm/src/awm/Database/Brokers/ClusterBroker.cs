/*
 * Writes Cluster objects and their associations to the database; reading clusters through this
 * broker's FillObject or GetAll throws NotSupportedException. Save first rejects the whole batch
 * if any cluster has an invalid hierarchy. It then saves each attached tour through the facade and
 * writes the cluster rows via the base broker, using the parameters from GetParameters. Afterwards
 * it rewrites four link tables per cluster by deleting the cluster's rows and inserting the
 * current set. Finally it relinks the route table so that only the cluster's Route, if any,
 * carries the cluster's id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Waste.Management;
using zalnetec.awm.Planning.Tours;
using log4net;

namespace zalnetec.awm.Database.Brokers
{
    internal class ClusterBroker : PrisatraBroker<Cluster>
    {
        /// <summary>
        /// The arguments after the table name are passed to PrisatraBroker unchanged; their meaning is
        /// defined there.
        /// </summary>
        public ClusterBroker(PrisatraDatabaseFacade facade) : base(facade, "cluster", false, true)
        {
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            // These are the 45 columns written for a cluster. GetParameters creates exactly one
            // parameter for each name here, in a different order, so adding or removing a column
            // means changing both lists.
            TableColumns = new[]
            {
                "id_clusterset",
                "static_weight_first_fraction",
                "first_fraction_weight_calculation_type",
                "color",
	            "avg_speed_collection",
	            "groupname",
	            "id_vehicle",
	            "allow_overload",
	            "connections_overhead",
	            "avg_speed_connection",
	            "dump_duration",
	            "minimum_connection_length",
	            "dump_zone",
	            "id_tour",
	            "avg_speed_approach",
	            "avg_speed_dump_driving",
	            "avg_speed_dump",
	            "avg_speed_return",
	            "dump_at_end",
	            "start_weight",
	            "use_collectionpoint_servicetime",
	            "use_bin_servicetime",
	            "use_bin_alternative_servicetime",
	            "sequence",
	            "comment",
	            "use_custom_speeds",
	            "loading_percentage",
	            "first_fraction_alternative_density_compressed",
	            "collections_per_year",
	            "loaders",
	            "break_duration1",
	            "hard_category_filter",
	            "use_bin_collectiontime",
	            "id_staff_drop_off_location",
	            "auto_optimization_locked",
	            "break_time1",
	            "start_time",
	            "optimization_begin_latitude",
	            "optimization_begin_longitude",
	            "bin_groups",
	            "use_bag_type_kind",
	            "use_bin_type_kind",
	            "is_flash_lightning_speed_mode_on",
	            "provision_quota",
	            "parent_id",
            };
        }

        /// <summary>
        /// Clusters cannot be built from a single row through this broker: any base path that calls
        /// FillObject ends in this exception, and GetAll refuses explicitly.
        /// </summary>
        protected override Cluster FillObject(DataRow row, IDbConnection connection)
        {
            throw new NotSupportedException();
        }

        protected override List<IDbDataParameter> GetParameters(Cluster item)
        {
            var parameters = new List<IDbDataParameter>();

            // Tour, Vehicle, StaffDropOffLocation and Parent are tested for null further down, but
            // Set is read directly.
            parameters.Add(MySqlQueryHelper.CreateParam("id_clusterset", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Set.Id));
            parameters.Add(MySqlQueryHelper.CreateParam("static_weight_first_fraction", MySql.Data.MySqlClient.MySqlDbType.Double, item.FirstFractionStaticWeight));
            parameters.Add(MySqlQueryHelper.CreateParam("first_fraction_weight_calculation_type", MySql.Data.MySqlClient.MySqlDbType.Double, item.FirstFractionWeightCalculationType));
            parameters.Add(MySqlQueryHelper.CreateParam("color", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Color.ToArgb()));
            parameters.Add(MySqlQueryHelper.CreateParam("groupname", MySql.Data.MySqlClient.MySqlDbType.VarChar, item.GroupName));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_approach", MySql.Data.MySqlClient.MySqlDbType.Double, item.AvgSpeedApproach));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_collection", MySql.Data.MySqlClient.MySqlDbType.Double, item.AvgSpeedCollection));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_connection", MySql.Data.MySqlClient.MySqlDbType.Double, item.AvgSpeedConnection));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_dump_driving", MySql.Data.MySqlClient.MySqlDbType.Double, item.AvgSpeedDumpDriving));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_dump", MySql.Data.MySqlClient.MySqlDbType.Double, item.AvgSpeedDump));
            parameters.Add(MySqlQueryHelper.CreateParam("avg_speed_return", MySql.Data.MySqlClient.MySqlDbType.Double, item.AvgSpeedReturn));
            parameters.Add(MySqlQueryHelper.CreateParam("dump_at_end", MySql.Data.MySqlClient.MySqlDbType.Int32, item.DumpAtEnd));
            parameters.Add(MySqlQueryHelper.CreateParam("start_weight", MySql.Data.MySqlClient.MySqlDbType.Int32, item.StartWeight));
            parameters.Add(MySqlQueryHelper.CreateParam("connections_overhead", MySql.Data.MySqlClient.MySqlDbType.Int16, item.ConnectionsOverhead));
            parameters.Add(MySqlQueryHelper.CreateParam("dump_duration", MySql.Data.MySqlClient.MySqlDbType.Int16, item.DumpDuration));
            parameters.Add(MySqlQueryHelper.CreateParam("allow_overload", MySql.Data.MySqlClient.MySqlDbType.Int16, item.AllowOverloadVehicle.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("dump_zone", MySql.Data.MySqlClient.MySqlDbType.Double, item.DumpZone));
            parameters.Add(MySqlQueryHelper.CreateParam("minimum_connection_length", MySql.Data.MySqlClient.MySqlDbType.Double, item.MinimumConnectionLength));
            parameters.Add(MySqlQueryHelper.CreateParam("use_collectionpoint_servicetime", MySql.Data.MySqlClient.MySqlDbType.Int32, item.UseCollectionPointServiceTime.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("use_bin_servicetime", MySql.Data.MySqlClient.MySqlDbType.Int32, item.UseBinServiceTime.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("use_bin_alternative_servicetime", MySql.Data.MySqlClient.MySqlDbType.Int32, item.UseBinAlternativeServiceTime.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("sequence", MySql.Data.MySqlClient.MySqlDbType.Int32, item.SequenceNumber));
            parameters.Add(MySqlQueryHelper.CreateParam("comment", MySql.Data.MySqlClient.MySqlDbType.Text, item.Comment));
            parameters.Add(MySqlQueryHelper.CreateParam("use_custom_speeds", MySql.Data.MySqlClient.MySqlDbType.Int32, item.UseCustomSpeeds));
            parameters.Add(MySqlQueryHelper.CreateParam("loading_percentage", MySql.Data.MySqlClient.MySqlDbType.Double, item.LoadingPercentage));
            parameters.Add(MySqlQueryHelper.CreateParam("first_fraction_alternative_density_compressed", MySql.Data.MySqlClient.MySqlDbType.Double, item.FirstFractionAlternativeDensityCompressed));
            parameters.Add(MySqlQueryHelper.CreateParam("collections_per_year", MySql.Data.MySqlClient.MySqlDbType.VarChar, item.CollectionsPerYear));
            parameters.Add(MySqlQueryHelper.CreateParam("loaders", MySql.Data.MySqlClient.MySqlDbType.Int32, item.NrOfLoaders));
            parameters.Add(MySqlQueryHelper.CreateParam("break_duration1", MySql.Data.MySqlClient.MySqlDbType.Int32, item.BreakDuration1));
            // Both times are stored in a double as minutes, so a StartTime of 6 h 30 min becomes
            // 390 and one of 45 s becomes 0.75.
            parameters.Add(MySqlQueryHelper.CreateParam("break_time1", MySql.Data.MySqlClient.MySqlDbType.Double, item.BreakTime1.TotalMinutes));
            parameters.Add(MySqlQueryHelper.CreateParam("start_time", MySql.Data.MySqlClient.MySqlDbType.Double, item.StartTime.TotalMinutes));
            parameters.Add(MySqlQueryHelper.CreateParam("hard_category_filter", MySql.Data.MySqlClient.MySqlDbType.VarChar, item.HardCategoryFilter));
            parameters.Add(MySqlQueryHelper.CreateParam("use_bin_collectiontime", MySql.Data.MySqlClient.MySqlDbType.Int32, item.UseBinCollectionTime));
            parameters.Add(MySqlQueryHelper.CreateParam("auto_optimization_locked", MySql.Data.MySqlClient.MySqlDbType.Int32, item.AutoOptimizationLocked.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("optimization_begin_latitude", MySql.Data.MySqlClient.MySqlDbType.Double, item.OptimizationBegin.Lat));
            parameters.Add(MySqlQueryHelper.CreateParam("optimization_begin_longitude", MySql.Data.MySqlClient.MySqlDbType.Double, item.OptimizationBegin.Lon));
            parameters.Add(MySqlQueryHelper.CreateParam("is_flash_lightning_speed_mode_on", MySql.Data.MySqlClient.MySqlDbType.Int32, item.IsFlashLightningSpeedModeOn));
            parameters.Add(MySqlQueryHelper.CreateParam("provision_quota", MySql.Data.MySqlClient.MySqlDbType.Double, item.ProvisionQuota));
            // An empty BinGroupFilter is written as NULL, the same as a null one, so the two
            // cannot be told apart in the bin_groups column.
            if (string.IsNullOrEmpty(item.BinGroupFilter))
            {
                parameters.Add(MySqlQueryHelper.CreateParam("bin_groups", MySql.Data.MySqlClient.MySqlDbType.VarChar, DBNull.Value));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("bin_groups", MySql.Data.MySqlClient.MySqlDbType.VarChar, item.BinGroupFilter));
            }

            parameters.Add(MySqlQueryHelper.CreateParam("use_bag_type_kind", MySql.Data.MySqlClient.MySqlDbType.Int32, item.UseBagTypeKind.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("use_bin_type_kind", MySql.Data.MySqlClient.MySqlDbType.Int32, item.UseBinTypeKind.ToInt()));

            // Tour, Vehicle and StaffDropOffLocation are each written as their Id, or as NULL when
            // the reference is null.
            if (item.Tour != null)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_tour", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Tour.Id));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_tour", MySql.Data.MySqlClient.MySqlDbType.Int32, DBNull.Value));
            }

            if (item.Vehicle != null)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_vehicle", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Vehicle.Id));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_vehicle", MySql.Data.MySqlClient.MySqlDbType.Int32, DBNull.Value));
            }

            if (item.StaffDropOffLocation != null)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_staff_drop_off_location", MySql.Data.MySqlClient.MySqlDbType.Int32, item.StaffDropOffLocation.Id));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("id_staff_drop_off_location", MySql.Data.MySqlClient.MySqlDbType.Int32, DBNull.Value));
            }

            // parent_id follows the same rule inline: Parent.Id, or NULL for a cluster without a
            // parent.
            parameters.Add(MySqlQueryHelper.CreateParam("parent_id", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Parent != null ? item.Parent.Id : (object)DBNull.Value));

            return parameters;
        }

        /// <summary>
        /// Validation runs before anything is written, so a single cluster with an invalid
        /// hierarchy stops the whole batch, including its tours. Tours are saved next, through the
        /// facade overload that does not take the connection, because GetParameters reads
        /// item.Tour.Id for the id_tour column.
        /// </summary>
        public override void Save(IDbConnection connection, IReadOnlyCollection<Cluster> items)
        {
            ValidateClusters(items);

            foreach (var cluster in items)
            {
                if (cluster.Tour != null)
                {
                    facade.Save(cluster.Tour);
                }
            }

            base.Save(connection, items);

            // The link tables and route updates need cluster.Id, so they run only after base.Save
            // has written the cluster rows. Each cluster is processed completely before the next
            // one.
            foreach (var cluster in items)
            {
                SaveCollectionPointTypes(connection, cluster);
                SaveCollectionTariffs(connection, cluster);
                SaveBinTypes(connection, cluster);
                SaveCollectionPoints(connection, cluster);

                // When there is a route, other routes pointing at this cluster are unlinked first;
                // then the route's IdCluster is set and the route is saved through the same
                // connection. Example: cluster 5 has Route 12, and routes 12 and 14 both hold
                // id_cluster 5; route 14 is set to NULL and route 12 keeps 5.
                if (cluster.Route != null)
                {
                    using (var query = connection.CreateCommand())
                    {
                        query.CommandText = "UPDATE route SET id_cluster = NULL WHERE id_cluster = ?id_cluster AND id != ?id";
                        query.Parameters.Add(query.CreateParameter("id_cluster", DbType.Int32, cluster.Id));
                        query.Parameters.Add(query.CreateParameter("id", DbType.Int32, cluster.Route.Id));
                        query.ExecuteNonQuery();
                        cluster.Route.IdCluster = cluster.Id;
                        facade.Save(connection, cluster.Route);
                    }
                }
                else
                {
                    // Without a route, every route row referring to this cluster is unlinked, so
                    // clearing Route in memory removes the link in the database as well.
                    using (var query = connection.CreateCommand())
                    {
                        query.CommandText = "UPDATE route SET id_cluster = NULL WHERE id_cluster = ?id_cluster";
                        query.Parameters.Add(query.CreateParameter("id_cluster", DbType.Int32, cluster.Id));
                        query.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the cluster's collection point type links by deleting all rows for the cluster,
        /// then inserting one row per entry in CollectionPointTypes. An empty collection therefore
        /// leaves no rows.
        /// </summary>
        private void SaveCollectionPointTypes(IDbConnection connection, Cluster cluster)
        {
            //delete all old
            MySqlQueryHelper.Delete(connection, "cluster_collectionpoint_type", "id_cluster", cluster.Id).ExecuteNonQuery();

            //insert new 
            using (var insertCommand = MySqlQueryHelper.Insert(connection, "cluster_collectionpoint_type", "id_cluster", "id_collectionpoint_type"))
            {
                var paramClusterId = insertCommand.CreateParameter("id_cluster", DbType.Int32, cluster.Id);
                // A single insert command is prepared with the cluster id fixed. Only the type
                // parameter changes per row; it is created with a null value that each pass of the
                // loop overwrites before executing.
                var paramCpTypeId = insertCommand.CreateParameter("id_collectionpoint_type", DbType.Int32, null);

                insertCommand.Parameters.Add(paramClusterId);
                insertCommand.Parameters.Add(paramCpTypeId);
                foreach (var cpType in cluster.CollectionPointTypes)
                {
                    paramCpTypeId.Value = cpType.Id;
                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Uses the same delete-then-insert replacement as SaveCollectionPointTypes, for the
        /// cluster_collection_tariff table, whose columns are named cluster_id and
        /// collection_tariff_id.
        /// </summary>
        private void SaveCollectionTariffs(IDbConnection connection, Cluster cluster)
        {
            //delete all old
            MySqlQueryHelper.Delete(connection, "cluster_collection_tariff", "cluster_id", cluster.Id).ExecuteNonQuery();

            //insert new 
            using (var insertCommand = MySqlQueryHelper.Insert(connection, "cluster_collection_tariff", "cluster_id", "collection_tariff_id"))
            {
                var paramClusterId = insertCommand.CreateParameter("cluster_id", DbType.Int32, cluster.Id);
                var paramCollectionTariffId = insertCommand.CreateParameter("collection_tariff_id", DbType.Int32, null);

                insertCommand.Parameters.Add(paramClusterId);
                insertCommand.Parameters.Add(paramCollectionTariffId);
                foreach (var collectionTariff in cluster.CollectionTariffs)
                {
                    paramCollectionTariffId.Value = collectionTariff.Id;
                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Uses the same replacement for cluster_bin_type; the parameter called paramCpTypeId here
        /// carries BinType ids for the type_id column.
        /// </summary>
        private void SaveBinTypes(IDbConnection connection, Cluster cluster)
        {
            //delete all old
            MySqlQueryHelper.Delete(connection, "cluster_bin_type", "cluster_id", cluster.Id).ExecuteNonQuery();

            //insert new 
            using (var insertCommand = MySqlQueryHelper.Insert(connection, "cluster_bin_type", "cluster_id", "type_id"))
            {
                var paramClusterId = insertCommand.CreateParameter("cluster_id", DbType.Int32, cluster.Id);
                var paramCpTypeId = insertCommand.CreateParameter("type_id", DbType.Int32, null);
                insertCommand.Parameters.Add(paramClusterId);
                insertCommand.Parameters.Add(paramCpTypeId);

                foreach (var binType in cluster.BinTypes)
                {
                    paramCpTypeId.Value = binType.Id;
                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the cluster's collection point links. When cluster.Count is above zero, it
        /// checks that every point in CollectionPoints still exists, then inserts one row per entry
        /// of CollectionPointAssignments in a single multi-row INSERT. A cluster whose Count is
        /// zero only loses its links.
        /// </summary>
        private void SaveCollectionPoints(IDbConnection connection, Cluster cluster)
        {
            //delete all old
            MySqlQueryHelper.Delete(connection, "cluster_collectionpoint", "id_cluster", cluster.Id).ExecuteNonQuery();

            //insert new 
            if (cluster.Count > 0)
            {
                using (var cpIdsCommand = connection.CreateCommand())
                {

                    // The ids are joined directly into the IN list, so points 4, 7 and 9 give
                    // WHERE id IN (4,7,9).
                    cpIdsCommand.CommandText = $"SELECT id FROM collectionpoint WHERE id IN ({string.Join(",", cluster.CollectionPoints.Select(cp => cp.Id))});";
                    var cpFromDatabaseIds = new List<int>();

                    using (var reader = cpIdsCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            cpFromDatabaseIds.Add(reader.GetInt32(0));
                        }
                    }

                    var collectionPointIds = cluster.CollectionPoints.Select(cp => cp.Id).ToList();
                    // Except yields each id that is missing from the database once. Example:
                    // CollectionPoints 4, 7 and 9 with a SELECT returning 4 and 9 leave [7], so
                    // the method throws naming ID 7 before any insert runs.
                    var collectionPointIdsNotExistingInDatabase = collectionPointIds.Except(cpFromDatabaseIds).ToList();

                    if (collectionPointIdsNotExistingInDatabase.Any())
                    {
                        // The message tells the user that these collection points no longer exist
                        // and that they should be removed from the tour planning or the
                        // application restarted.
                        throw new Exception($@"Die Sammelstellen mit den IDs {string.Join(",", collectionPointIdsNotExistingInDatabase)} existieren in der Datenbank nicht mehr, entfernen Sie diese Sammelstellen aus der Tourenplanung oder starten Sie PRISATRA neu");
                    }
                    
                    var sb = new StringBuilder("INSERT INTO cluster_collectionpoint (id_cluster, id_collectionpoint, selected_intervals) VALUES ");
                    var index = 0;
                    // The same command object is reused for the INSERT. Cluster and point ids go
                    // into the text literally, while each non-empty interval set gets its own
                    // parameter, numbered by the assignment's position, which keeps the names
                    // unique. Example for cluster 5 with points 10, 11 and 12, where only 11 has
                    // intervals: (5, 10, NULL),(5, 11, ?selected_intervals1),(5, 12, NULL),
                    foreach (var assignment in cluster.CollectionPointAssignments)
                    {
                        var interval = "NULL";

                        if (assignment.SelectedIntervals.Any())
                        {
                            interval = $"?selected_intervals{index}";
                            cpIdsCommand.Parameters.Add(cpIdsCommand.CreateParameter($"selected_intervals{index}", DbType.String, assignment.SelectedIntervalsText));
                        }

                        sb.Append($"({cluster.Id}, {assignment.Point.Id}, {interval}),");
                        index++;
                    }
                    // Every tuple was followed by a comma, so the builder ends in a comma at this
                    // point. RemoveLast is applied to it before the text replaces the SELECT as
                    // CommandText.
                    sb.RemoveLast();

                    cpIdsCommand.CommandText = sb.ToString();
                    cpIdsCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Collects (cluster, reason) pairs and throws one ArgumentException listing all of them.
        /// The single check marks clusters for which ClusterHelper.ClusterHierarchyIsInvalid
        /// returns true, with the reason that no loops may arise. Each entry starts a new line with
        /// an arrow, the cluster's name and its id.
        /// </summary>
        private void ValidateClusters(IReadOnlyCollection<Cluster> items)
        {
            var invalidClusters = new List<(Cluster Cluster, string Reason)>();

            var clustersWithInvalidHierarchy = items.Where(ClusterHelper.ClusterHierarchyIsInvalid);
            invalidClusters.AddRange(clustersWithInvalidHierarchy.Select(cluster => (cluster, "Es dürfen keine Schleifen entstehen")));

            if (invalidClusters.Any())
            {
                var invalidClustersInfo = invalidClusters
                    .Select(entry => $"\n→ Abfuhrgebiet '{entry.Cluster.Name}' (ID {entry.Cluster.Id}) - {entry.Reason}")
                    .ToList();

                // The entries already begin with a line break, so joining them with ", " leaves a
                // comma at the end of every line except the last. For example, two bad clusters
                // produce two arrow lines under the heading sentence.
                throw new ArgumentException($"Folgende Abfuhrgebiete können aus den angegebenen Gründen nicht gespeichert werden:{string.Join(", ", invalidClustersInfo)}");
            }
        }
        
        /// <summary>
        /// Loading every cluster is refused with NotSupportedException, matching FillObject, so
        /// clusters are not read through this broker.
        /// </summary>
        public override List<Cluster> GetAll(IDbConnection connection)
        {
            throw new NotSupportedException("GetAll for Clusters is not allowed");
        }
    }
}
