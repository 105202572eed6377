using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;
using zalnetec.awm;
using zalnetec.awm.Database;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.RuleEngine.Models;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using Zennetia.SyraLor;

namespace awm.Tests
{
    [Collection("Database")]
    public class DatabasePlanningTests
    {
        private readonly DatabaseSchemaFixture db;
        public DatabasePlanningTests(DatabaseSchemaFixture db) { this.db = db; }

        // The clustering window's "save project" (menuItemSaveModel_Click).
        private static void SaveProject(ResourceManager resources, Scenario scenario)
        {
            resources.Save(scenario);
            foreach (var clustering in scenario.Clusterings) resources.Save(clustering);
        }

        /// <summary>
        /// A saved project is read back by a new session with its clustering; given a rule in the rules window ("Regel
        /// hinzufügen") and saved again, "delete project" (menuItemDeletePlanProj_Click) removes it, rule included, and a new
        /// session no longer finds either. Its clustering has no cluster: saving one validates it through ClusterValidator,
        /// which needs WPF (MessageBox).
        /// </summary>
        [Fact]
        public void A_project_with_a_rule_is_read_back_and_is_gone_once_deleted()
        {
            var resources = new ResourceManager(db.Facade);
            var scenario = new Scenario { Name = "Projekt", Network = PlanningScenarioTests.Street(out _) };
            scenario.Network.Name = "Projektnetz";
            scenario.Clusterings.Add(new ClusterSet { Name = "Variante", Scenario = scenario });
            SaveProject(resources, scenario);
            Assert.Equal("Variante", Assert.Single(new ResourceManager(new PrisatraDatabaseFacade(db.Access)).Get<Scenario>(scenario.Id).Clusterings).Name);
            scenario.Rules.Add(new Rule { Name = "1. Regel" });
            SaveProject(resources, scenario);
            Assert.Contains("1. Regel", new ResourceManager(new PrisatraDatabaseFacade(db.Access)).GetAllNames<Rule>());

            foreach (var clustering in scenario.Clusterings.ToList())
            {
                clustering.Clusters.ToList().ForEach(resources.Delete);
                resources.Delete<ClusterSet>(clustering);
            }
            resources.DeleteRules(scenario.Rules.ToList());
            resources.Delete(scenario);

            var session = new ResourceManager(new PrisatraDatabaseFacade(db.Access));
            Assert.DoesNotContain("Projekt", session.GetAllNames<Scenario>());
            Assert.DoesNotContain("1. Regel", session.GetAllNames<Rule>());
        }

        /// <summary>
        /// The "Leerungen pro Jahr" of a project's creation parameters (which ScenarioController filters the rhythms by)
        /// are saved with it and read back by a new session.
        /// </summary>
        [Fact]
        public void A_projects_collections_per_year_are_read_back()
        {
            var scenario = new Scenario { Name = "Leerungen", Network = PlanningScenarioTests.Street(out _) };
            scenario.Network.Name = "Leerungsnetz";
            scenario.CreationParameters.CollectionsPerYear = "26;52";
            new ResourceManager(db.Facade).Save(scenario);

            Assert.Equal("26;52", new ResourceManager(new PrisatraDatabaseFacade(db.Access)).Get<Scenario>(scenario.Id).CreationParameters.CollectionsPerYear);
        }

        /// <summary>
        /// A project's cluster with a stored follow-up cluster (which the point route from an arc route goes on to) is read
        /// back by a new session linked to that cluster. The clusters are written as rows: saving one needs WPF (see above).
        /// </summary>
        [Fact]
        public void A_clusters_follow_up_cluster_is_read_back()
        {
            var scenario = new Scenario { Name = "Folgegebiet", Network = PlanningScenarioTests.Street(out _) };
            scenario.Network.Name = "Folgenetz";
            scenario.Clusterings.Add(new ClusterSet { Name = "Variante", Scenario = scenario });
            SaveProject(new ResourceManager(db.Facade), scenario);
            int first, second;
            using (var connection = new MySqlConnection(db.Access.ToMySqlConnectionString()))
            {
                connection.Open();
                var insert = new MySqlCommand("INSERT INTO cluster (id_clusterset, sequence) VALUES (@set, 1)", connection);
                insert.Parameters.AddWithValue("@set", scenario.Clusterings[0].Id);
                insert.ExecuteNonQuery();
                first = (int)insert.LastInsertedId;
                insert = new MySqlCommand("INSERT INTO cluster (id_clusterset, sequence, follow_up_cluster_id) VALUES (@set, 2, @first)", connection);
                insert.Parameters.AddWithValue("@set", scenario.Clusterings[0].Id);
                insert.Parameters.AddWithValue("@first", first);
                insert.ExecuteNonQuery();
                second = (int)insert.LastInsertedId;
            }

            var clusters = Assert.Single(new ResourceManager(new PrisatraDatabaseFacade(db.Access)).Get<Scenario>(scenario.Id).Clusterings).Clusters;
            Assert.Equal((int?)first, clusters.Single(c => c.Id == second).FollowUpCluster?.Id);
            Assert.Null(clusters.Single(c => c.Id == first).FollowUpCluster);
        }

        /// <summary>
        /// A route linked to a cluster (ClusterBroker saves the cluster's route with its id) is read back with that
        /// cluster, so saving the route again keeps the link.
        /// </summary>
        [Fact]
        public void A_routes_cluster_is_read_back()
        {
            int cluster;
            using (var connection = new MySqlConnection(db.Access.ToMySqlConnectionString()))
            {
                connection.Open();
                var insert = new MySqlCommand("INSERT INTO cluster () VALUES ()", connection);
                insert.ExecuteNonQuery();
                cluster = (int)insert.LastInsertedId;
            }
            var route = new ArcRoute { Name = "Clusterroute", IdCluster = cluster };
            db.Facade.Save(route);

            Assert.Equal(cluster, new PrisatraDatabaseFacade(db.Access).Get<ArcRoute>(route.Id).IdCluster);
        }

        /// <summary>
        /// The intersection tool deletes an unused intersection (RemoveIntersection); an arc end drawn at the same
        /// place afterwards gets a new intersection, not the deleted one.
        /// </summary>
        [Fact]
        public void A_deleted_intersection_is_not_found_again_as_a_neighbour()
        {
            var controller = new IntersectionController(new ResourceManager(db.Facade));
            var position = new LatLon(47.5, 13.5);
            var deleted = controller.AddIntersection(position, true);

            Assert.True(controller.RemoveIntersection(deleted, true));
            var added = controller.AddIntersection(position, 10, false, out var alreadyExists);

            Assert.False(alreadyExists);
            Assert.NotSame(deleted, added);
        }
    }
}
