using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Xml;
using Xunit;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Optimizations;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Optimizations.Messages;
using zalnetec.awm.Optimizations.Solutions;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Protocols.Iop;
using zalnetec.awm.Vehicles;
using Zalnetec.Library.Database;

namespace awm.Tests
{
    public class ProtocolsOptimusTests
    {
        private static DatabaseAccessConfiguration Access() => new DatabaseAccessConfiguration
        { DatabaseHostname = "127.0.0.1", DatabaseUsername = "awm", DatabasePassword = "p=w", DatabaseName = "awm_test" };

        [Fact]
        public void ClusterOptimizationSentToTheServerReadsBackWithSettingsAndTasks()
        {
            var tour = new Tour { Name = "Tour 1", Begin = new VehicleLocation { Id = 4 }, End = new VehicleLocation { Id = 5 } };
            var optimization = new ClusterOptimization
            {
                DatabaseAccess = Access(), OverwriteResults = true, SolverName = SolverName.Concorde,
                MaxDistanceLocationToReference = 150, LeftTurnCosts = 10, RightTurnCosts = 2, UTurnCosts = 60
            };
            optimization.Tasks.Add(new ClusterOptimizationTask(new Cluster { Id = 9, Tour = tour }));
            optimization.Tasks.Add(new ClusterOptimizationTask(new Cluster { Id = 10 }) { RouteName = null });

            // The server gets the document's OuterXml.
            var read = new XmlDocument();
            read.LoadXml(optimization.Serialize().OuterXml);

            var root = read.DocumentElement;
            Assert.Equal("ClusterOptimization", root.Name);
            Assert.Equal("True", root.GetAttribute("overwriteResults"));
            Assert.Equal("-1", root.GetAttribute("scenarioId"));
            Assert.Equal("Concorde", root.GetAttribute("solver"));
            Assert.Equal("False", root.GetAttribute("trimRoutes"));
            Assert.Equal(new[] { "150", "10", "2", "60" }, new[] { "maxDistanceLocationToReference", "leftTurnCosts", "rightTurnCosts", "uTurnCosts" }.Select(root.GetAttribute));
            var access = (XmlElement)root.SelectSingleNode("DatabaseAccess");
            Assert.Equal(new[] { "127.0.0.1", "awm", "p=w", "awm_test" }, new[] { "databaseHostname", "databaseUsername", "databasePassword", "databaseName" }.Select(access.GetAttribute));
            var tasks = root.SelectNodes("Task");
            Assert.Equal(2, tasks.Count);
            Assert.Equal(new[] { "9", "4", "5", "Tour 1" }, new[] { "clusterId", "startId", "endId", "routeName" }.Select(((XmlElement)tasks[0]).GetAttribute));
            Assert.Equal(new[] { "10", "-1", "-1", "" }, new[] { "clusterId", "startId", "endId", "routeName" }.Select(((XmlElement)tasks[1]).GetAttribute));
        }

        [Fact]
        public void TaggedMessageReadsBackTypeSolverAndDatabaseAccess()
        {
            var protocol = new ZalnetecOptimusProtocol();
            var message = protocol.Write(ZalnetecOptimusProtocolTag.Type, typeof(ClusterOptimization).FullName)
                + protocol.Write(ZalnetecOptimusProtocolTag.SolverName, SolverName.Christofides)
                + protocol.Write(ZalnetecOptimusProtocolTag.DatabaseHostname, "127.0.0.1")
                + protocol.Write(ZalnetecOptimusProtocolTag.DatabaseUsername, "awm")
                + protocol.Write(ZalnetecOptimusProtocolTag.DatabasePassword, "geheim")
                + protocol.Write(ZalnetecOptimusProtocolTag.DatabaseName, "awm_test")
                + protocol.Write(ZalnetecOptimusProtocolTag.Scenario, 3);

            Assert.Equal("Type=zalnetec.awm.Optimizations.Clustering.ClusterOptimization;", protocol.Write(ZalnetecOptimusProtocolTag.Type, typeof(ClusterOptimization).FullName));
            Assert.Equal(typeof(ClusterOptimization), protocol.GetOptimizationType(message));
            Assert.Equal(SolverName.Christofides, protocol.GetSolverName(message));
            var access = protocol.GetDatabaseAccess(message);
            Assert.Equal(new[] { "127.0.0.1", "awm", "geheim", "awm_test" }, new[] { access.DatabaseHostname, access.DatabaseUsername, access.DatabasePassword, access.DatabaseName });
            Assert.Equal("3", protocol.Get(message, ZalnetecOptimusProtocolTag.Scenario));
            Assert.Null(protocol.Get(message, ZalnetecOptimusProtocolTag.Route));
            Assert.Throws<ArgumentNullException>(() => protocol.GetSolverName(protocol.Write(ZalnetecOptimusProtocolTag.Scenario, 3)));
        }

        [Serializable]
        public class ForeignMessage : OptimizationServerMessage
        {
            public ForeignMessage() : base("fremd") { }
        }

        // A server on this machine takes the login, answers it, takes the optimization and sends the answer.
        private static List<object> SendToServer(OptimizationServerMessage answer)
        {
            var received = new List<object>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Deserialize(client.GetStream());
                    formatter.Serialize(client.GetStream(), new LoginSuccessfulMessage());
                    formatter.Deserialize(client.GetStream());
                    formatter.Serialize(client.GetStream(), answer);
                }
            });
            var api = new OptimizationServerAPI(new OptimizationServerAccess { Hostname = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, Username = "optimizer", Password = "geheim" });
            api.OptimizationResultReceived += solution => received.Add(solution);
            api.MessageAnnounced += (sender, message) => received.Add(message);
            api.Aborted += (sender, ex) => received.Add(ex);
            api.Send(new ClusterOptimization { DatabaseAccess = Access() });
            server.Wait();
            listener.Stop();
            return received;
        }

        [Fact]
        public void SolutionOfTheOptimizationServerIsHandedOn()
        {
            var received = SendToServer(new ResultMessage("fertig", new ClusterOptimizationSolution { RouteIds = { 3, 4 } }));

            Assert.Equal(new[] { 3, 4 }, Assert.IsType<ClusterOptimizationSolution>(Assert.Single(received)).RouteIds);
        }

        [Fact]
        public void AnswerOfATypeOutsideTheProgramIsRefusedUnread()
        {
            Assert.IsType<SerializationException>(Assert.Single(SendToServer(new ForeignMessage())));
        }
    }
}
