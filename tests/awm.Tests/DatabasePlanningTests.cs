using System.Linq;
using Xunit;
using zalnetec.awm.Database;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;

namespace awm.Tests
{
    [Collection("Database")]
    public class DatabasePlanningTests
    {
        private readonly DatabaseSchemaFixture db;
        public DatabasePlanningTests(DatabaseSchemaFixture db) { this.db = db; }

        /// <summary>
        /// The clustering window's "save project" and "delete project" (menuItemSaveModel_Click, menuItemDeletePlanProj_MouseUp),
        /// each read back by a new session: the project comes back with its clustering and cluster, and is gone once deleted.
        /// ResourceManager validates a cluster through ClusterValidator, which needs WPF (MessageBox): the steps call the
        /// facade as ResourceManager's Save and Delete do after validating.
        /// </summary>
        [Fact]
        public void A_saved_project_is_read_back_with_its_clusters_and_is_gone_once_deleted()
        {
            var tour = new Tour { Name = "Projekt-1" };
            db.Facade.Save(tour);
            var scenario = new Scenario { Name = "Projekt", Network = PlanningScenarioTests.Street(out _) };
            scenario.Network.Name = "Projektnetz";
            var set = new ClusterSet { Name = "Variante", Scenario = scenario };
            set.Clusters.Add(new Cluster { Set = set, Tour = tour });
            scenario.Clusterings.Add(set);

            db.Facade.Save(scenario);
            foreach (var clustering in scenario.Clusterings)
            {
                db.Facade.Save(clustering);
                foreach (var cluster in clustering.Clusters) db.Facade.Save(cluster);
            }

            var loaded = new PrisatraDatabaseFacade(db.Access).Get<Scenario>(scenario.Id);
            Assert.Equal("Projekt-1", Assert.Single(Assert.Single(loaded.Clusterings).Clusters).Tour.Name);

            foreach (var clustering in scenario.Clusterings)
            {
                foreach (var cluster in clustering.Clusters) db.Facade.Delete(cluster);
                db.Facade.Delete(clustering);
            }
            db.Facade.Delete(scenario);

            var session = new PrisatraDatabaseFacade(db.Access);
            Assert.DoesNotContain("Projekt", session.GetAllNames<Scenario>());
            Assert.DoesNotContain("Variante", session.GetAllNames<ClusterSet>());
        }
    }
}
