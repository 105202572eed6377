/*
 * Moves the mapping of collection points to clusters into a new cluster_collectionpoint join
 * table, links clusters to tours, and then drops the cluster and route columns the old data relied
 * on. Execute creates the table with foreign keys to cluster and collectionpoint. It then reads
 * every scenario, cluster and arc combination into ScenarioClusterArc objects and fills each with
 * the collection points that scenario_link lists for that arc and scenario. The resulting pairs
 * are written in batched INSERT statements. Afterwards GetClusters, GetTours and GetRoutes load
 * rows into the nested classes for the id_tour and id_cluster updates. These helpers must run
 * before the DropColumn calls, because they read cluster.name, cluster.id_first_fraction and
 * route.id_tour.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate117 : DatabaseUpdate
    {

        public DatabaseUpdate117()
            : base(117)
        { 

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle neue Tabelle CLUSTER_COLLECTIONPOINT");
            var colums = new List<ColumnSchema>();
            colums.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            colums.Add(new ColumnSchema("id_cluster", MySqlDbType.Int32, true));
            colums.Add(new ColumnSchema("id_collectionpoint", MySqlDbType.Int32, true));
            MySqlSchema.CreateTable(
                 (MySqlConnection)connection,
                 "cluster_collectionpoint",
                 colums,
                 "id",
                 Engine.INNODB);
            // Both foreign keys need the cluster and collectionpoint tables to exist already, and
            // each is given CASCADE for both of its actions.
            MySqlSchema.AddForeignKey(
                 (MySqlConnection)connection,
                 "cluster_collectionpoint",
                 "id_cluster",
                 "cluster",
                 "id",
                 "FK_cluster_collectionpoint_id_cluster",
                 Zalnetec.Library.Database.ForeignKeyAction.CASCADE,
                 Zalnetec.Library.Database.ForeignKeyAction.CASCADE);


            MySqlSchema.AddForeignKey(
                 (MySqlConnection)connection,
                 "cluster_collectionpoint",
                 "id_collectionpoint",
                 "collectionpoint",
                 "id",
                 "FK_cluster_collectionpoint_id_collectionpoint",
                 Zalnetec.Library.Database.ForeignKeyAction.CASCADE,
                 Zalnetec.Library.Database.ForeignKeyAction.CASCADE);

            OnMessageAnnounced("Übertrage Sammelstellen in Cluster");
            // The first query is read to the end and buffered in links before any other command
            // runs, because a MySQL connection cannot execute a second command while a reader on
            // it is still open.
            var links = new List<ScenarioClusterArc>();
            using (var cmd = connection.CreateCommand())
            {
                // Each row is one scenario, cluster and arc triple, with a cluster reaching its
                // scenario through its clusterset. A cluster with several arcs yields one row per
                // arc, so the same IdCluster can appear in many links.
                cmd.CommandText = @"SELECT s.id as sid, c.id as cid, ca.id_arc as aid FROM scenario as s
                                        INNER JOIN clusterset as cs ON cs.id_scenario = s.id
                                        INNER JOIN cluster as c ON c.id_clusterset = cs.id
                                        INNER JOIN cluster_arc as ca ON c.id = ca.id_cluster";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var scenarioClusterArc = new ScenarioClusterArc();
                        // Columns are read by position in the order of the SELECT list: 0 is sid,
                        // 1 is cid, 2 is aid.
                        scenarioClusterArc.IdScenario = reader.GetInt32(0);
                        scenarioClusterArc.IdCluster = reader.GetInt32(1);
                        scenarioClusterArc.IdArc = reader.GetInt32(2);
                        links.Add(scenarioClusterArc);

                    }
                }
            }
            using (var cmd = connection.CreateCommand())
            {
                // One parameterised command is reused for every link, and only the two parameter
                // values change per iteration. Each reader is disposed by its using block before
                // the next ExecuteReader runs on the same connection.
                cmd.CommandText = @"SELECT id_collectionpoint FROM scenario_link WHERE id_arc = ?id_arc AND id_scenario = ?id_scenario";
                var idArc = new MySqlParameter("?id_arc", MySqlDbType.Int32);
                var idScenario = new MySqlParameter("?id_scenario", MySqlDbType.Int32);
                cmd.Parameters.Add(idArc);
                cmd.Parameters.Add(idScenario);
                double lastPercent = 0;
                for (int i = 0; i < links.Count; i++)
                {
                    var link = links[i];
                    idScenario.Value = link.IdScenario;
                    idArc.Value = link.IdArc;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Several rows may come back for one arc and scenario, and each
                            // collection point id is appended. A link with no matching rows keeps
                            // an empty list and later contributes nothing to the insert.
                            link.CollectionPoints.Add(reader.GetInt32(0));
                        }
                    }
                    // A message is sent only when the rounded percentage rises above the last one
                    // reported. Example: with 400 links, i = 4 gives 1 % and is announced; i = 5
                    // gives 1.25, which rounds to 1, so no second message is sent.
                    var percent = Math.Round(((double)i / (double)links.Count) * 100, 0);
                    if (percent > lastPercent)
                    {
                        lastPercent = percent;
                        OnMessageAnnounced($"Lade Sammelstellen {percent.ToInvariantString(0)} %");
                    }
                    
                }
            }
            using (var cmd = connection.CreateCommand())
            {
                // Rows are collected into multi-row INSERT statements, prefix followed by
                // (cluster, point),(cluster, point) and so on. c counts the tuples in the
                // statement currently being built.
                var prefix = @"INSERT INTO cluster_collectionpoint (id_cluster, id_collectionpoint) VALUES ";
                var commandText = new StringBuilder(prefix);
                double lastPercent = 0;
                int c = 0;
                foreach (var link in links)
                {
                    // IndexOf returns this link object's position in links and is used only for
                    // the progress figure.
                    var index = links.IndexOf(link);
                    // The size check runs before a link's points are appended, so a batch is sent
                    // only once it already holds more than 500 tuples. Example: with 10 points per
                    // link, c reaches 510 after 51 links, and the statement is sent before the
                    // 52nd link adds its points. After sending, the builder restarts from the
                    // prefix and c returns to 0.
                    if (c > 500)
                    {
                        // Each tuple is appended followed by a comma, and RemoveLast is called on
                        // the builder before its text becomes the command.
                        commandText.RemoveLast();
                        cmd.CommandText = commandText.ToString();
                        cmd.ExecuteNonQuery();
                        commandText = new StringBuilder(prefix);
                        c = 0;
                        var percent = Math.Round(((double)index / (double)links.Count) * 100, 0);
                        if (percent > lastPercent)
                        {
                            lastPercent = percent;
                            OnMessageAnnounced($"Übertrage Sammelstellen {percent.ToInvariantString(0)} %");
                        }
                    }


                    foreach (var idCollecitonPoint in link.CollectionPoints)
                    {
                        commandText.AppendFormat("({0}, {1}),", link.IdCluster, idCollecitonPoint);
                        c++;
                    }
                }
                // The remaining tuples are sent after the loop. Because c > 0 is checked, no
                // INSERT is run when the last batch is empty, including when no link has any
                // points.
                if (c > 0)
                {
                    commandText.RemoveLast();
                    cmd.CommandText = commandText.ToString();
                    cmd.ExecuteNonQuery();
                }
            }

            OnMessageAnnounced("Verknüpfungen zwischen Clustern und Touren werden gesucht");
            // Clusters and tours are loaded fully into lists, so their readers are closed before
            // any UPDATE runs.
            var clusters = GetClusters(connection);
            var tours = GetTours(connection);
            // Iterates over a copy from ToList because matched clusters are removed from clusters
            // inside the loop, and enumerating the list itself while removing would throw. A
            // cluster matches the first tour with the same Name and IdFraction. Both are Int32?,
            // so a cluster and a tour that both have a NULL id_first_fraction match on name alone.
            foreach(var cluster in clusters.ToList())
            {
                var matchingTour = tours.Where(t => t.Name == cluster.Name && t.IdFraction == cluster.IdFraction).FirstOrDefault();
                if (matchingTour != null)
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        // The int ids are concatenated into the SQL text. The matched cluster is
                        // removed so the route pass below sees only clusters that found no tour by
                        // name.
                        cmd.CommandText = "UPDATE cluster SET id_tour = " + matchingTour.Id + " WHERE id = " + cluster.Id;
                        cmd.ExecuteNonQuery();
                        clusters.Remove(cluster);
                    }
                }
            }

            var routes = GetRoutes(connection);
            foreach (var cluster in clusters.ToList())
            {
                // For a cluster with no name match, the first route that points to this cluster
                // and carries a non-null tour supplies id_tour. That route's id_cluster is then
                // written with the cluster id.
                var matchingTour = routes.Where(r => r.IdCluster == cluster.Id && r.IdTour != null).FirstOrDefault();
                if (matchingTour != null)
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE cluster SET id_tour = " + matchingTour.IdTour + " WHERE id = " + cluster.Id;
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "UPDATE route SET id_cluster = " + cluster.Id + " WHERE id = " + matchingTour.Id;
                        cmd.ExecuteNonQuery();
                        clusters.Remove(cluster);
                    }
                }
            }

            

            // Every route that had a non-null id_cluster when GetRoutes read it is updated with
            // that loaded value. Routes read with NULL are left untouched.
            foreach(var route in routes)
            {
                if (route.IdCluster != null)
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE route SET id_cluster = " + route.IdCluster + " WHERE id = " + route.Id;
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            OnMessageAnnounced("Entferne Spalten aus der Tabelle CLUSTER");
            // Each constraint is dropped before the columns it covers, since MySQL refuses to drop
            // a column that a foreign key still uses. After these calls, cluster no longer holds
            // the name and fraction data read by GetClusters above.
            MySqlSchema.DropUniqueKey((MySqlConnection)connection, "cluster", "UniqueName");
            MySqlSchema.DropForeignKey(connection, "cluster", "FK_cluster_dumploaction");
            MySqlSchema.DropForeignKey(connection, "cluster", "FK_cluster_id_begin");
            MySqlSchema.DropForeignKey(connection, "cluster", "FK_cluster_id_end");
            MySqlSchema.DropForeignKey(connection, "cluster", "FK_cluster_id_first_fraction");
            MySqlSchema.DropForeignKey(connection, "cluster", "FK_cluster_id_second_fraction");
            MySqlSchema.DropColumn(connection, "cluster", "name");
            MySqlSchema.DropColumn(connection, "cluster", "id_begin");
            MySqlSchema.DropColumn(connection, "cluster", "id_end");
            MySqlSchema.DropColumn(connection, "cluster", "id_dump");
            MySqlSchema.DropColumn(connection, "cluster", "id_first_fraction");
            MySqlSchema.DropColumn(connection, "cluster", "id_second_fraction");


            // route loses id_roadnetwork and id_tour the same way, with each foreign key removed
            // before its column.
            MySqlSchema.DropForeignKey(connection, "route", "FK_route_tour");
            MySqlSchema.DropColumn(connection, "route", "id_tour");
            MySqlSchema.DropForeignKey(connection, "route", "FK_route_id_roadnetwork");
            MySqlSchema.DropColumn(connection, "route", "id_roadnetwork");
            MySqlSchema.DropForeignKey(connection, "route", "FK_route_tour");
            MySqlSchema.DropColumn(connection, "route", "id_tour");

        }

        /// <summary>
        /// Reads every tour row into a TourObject. name must be non-null in every row, because
        /// casting DBNull to string throws, while a NULL id_first_fraction leaves IdFraction null.
        /// The Int32 casts require the columns to come back as 32-bit integers.
        /// </summary>
        private List<TourObject> GetTours(IDbConnection connection)
        {
            var tours = new List<TourObject>();
            using(var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT id, name, id_first_fraction FROM tour";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var tour = new TourObject();
                        tour.Id = (Int32)reader["id"];
                        tour.Name = (string)(reader["name"]);
                        if (!DBNull.Value.Equals(reader["id_first_fraction"]))
                        {
                            tour.IdFraction = (Int32)(reader["id_first_fraction"]);
                        }
                        tours.Add(tour);
                    }
                }
            }
            return tours;
        }

        /// <summary>
        /// Same shape as GetTours but over cluster, and it must run before DropColumn removes
        /// cluster.name and cluster.id_first_fraction.
        /// </summary>
        private List<ClusterObject> GetClusters(IDbConnection connection)
        {
            var clusters = new List<ClusterObject>();
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT id, name, id_first_fraction FROM cluster";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var cluster = new ClusterObject();
                        cluster.Id = (Int32)reader["id"];
                        cluster.Name = (string)(reader["name"]);
                        if (!DBNull.Value.Equals(reader["id_first_fraction"]))
                        {
                            cluster.IdFraction = (Int32)(reader["id_first_fraction"]);
                        }
                        clusters.Add(cluster);
                    }
                }
            }
            return clusters;
        }

        /// <summary>
        /// Reads id, id_tour and id_cluster from route. NULL in either nullable id is left as null,
        /// so Execute can test them with != null.
        /// </summary>
        private List<RouteObject> GetRoutes(IDbConnection connection)
        {
            var routes = new List<RouteObject>();
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT id, id_tour, id_cluster FROM route";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var route = new RouteObject();
                        route.Id = (Int32)reader["id"];
                        if (!DBNull.Value.Equals(reader["id_tour"]))
                        {
                            route.IdTour = (Int32)(reader["id_tour"]);
                        }
                        if (!DBNull.Value.Equals(reader["id_cluster"]))
                        {
                            route.IdCluster = (Int32)(reader["id_cluster"]);
                        }
                        routes.Add(route);
                    }
                }
            }
            return routes;
        }


        /// <summary>
        /// One row of the scenario, cluster and arc query, plus the collection points found for it
        /// in scenario_link.
        /// </summary>
        public class ScenarioClusterArc
        {
            public int IdScenario { get; set; }
            public int IdCluster { get; set; }
            public int IdArc { get; set; }

            /// <summary>
            /// Initialised to an empty list so Execute can Add to it without a null check.
            /// </summary>
            public List<int> CollectionPoints { get; set; } = new List<int>();

        }

        /// <summary>
        /// In-memory copies of tour, cluster and route rows used only for matching in Execute. Each
        /// nullable property stays null when its column was NULL.
        /// </summary>
        public class TourObject
        {
            public Int32 Id { get; set; }
            public string Name { get; set; }

            public Int32? IdFraction { get; set; }
        }

        public class ClusterObject
        {
            public Int32 Id { get; set; }
            public string Name { get; set; }

            public Int32? IdFraction { get; set; }

        }

        public class RouteObject
        {
            public Int32 Id { get; set; }
            public Int32? IdTour { get; set; }

            public Int32? IdCluster { get; set; }
        }
    }
}
