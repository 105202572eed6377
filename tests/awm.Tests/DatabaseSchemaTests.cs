using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;
using zalnetec.awm;
using zalnetec.awm.Database;
using zalnetec.awm.Database.Updates.Versions.Versions09x;
using DatabaseUpdate167 = zalnetec.awm.Database.Updates.Versions.Versions16x.DatabaseUpdate167;
using DatabaseUpdate221 = zalnetec.awm.Database.Updates.Versions.Versions22x.DatabaseUpdate221;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Serialization;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.Updates;

namespace awm.Tests
{
    /// <summary>awm on a database made from its schema file.</summary>
    [Collection("Database")]
    public class DatabaseSchemaTests
    {
        private readonly DatabaseSchemaFixture db;
        public DatabaseSchemaTests(DatabaseSchemaFixture db) { this.db = db; }

        private CollectionPoint PointWithBins(string name)
        {
            PlanningResources.Get();
            var fraction = new Fraction { Name = "Restmüll " + name };
            db.Facade.Save(fraction);
            var service = db.Facade.GetAll<CollectionService>().Single(s => s.Name == "Vollservice");
            var point = new CollectionPoint { Name = name };
            foreach (var volume in new[] { 120, 240 })
            {
                var bin = CollectionVatHelper.Create(name + "/" + volume);
                bin.Volume = volume;
                bin.Fraction = fraction;
                bin.Service = service;
                point.Vats.Add(bin);
            }
            db.Facade.Save(point);
            return point;
        }

        /// <summary>awm's start after login: ResourceManagerInitializer as App runs it (updates, then the data load).</summary>
        [Fact]
        public void StartFindsNoUpdateAndLoadsTheData()
        {
            var point = PointWithBins("Start");
            var manager = new ResourceManager(db.Facade);
            var start = new ResourceManagerInitializer { Manager = manager };
            var messages = new List<string>();
            Exception aborted = null;
            string finished = null;
            start.MessageAnnounced += (s, m) => messages.Add(m);
            start.Aborted += (s, e) => aborted = e;
            start.Finished += (s, m) => finished = m;

            start.Execute();

            Assert.Null(aborted);
            Assert.NotNull(finished);
            Assert.Contains("Keine Updates benötigt", messages);
            Assert.DoesNotContain("Erforderliche Updates werden installiert", messages);
            Assert.Equal(new[] { "Bereitstellung", "Normal", "Teilservice", "Vollservice" }, manager.GetAll<CollectionService>().Select(s => s.Name).OrderBy(n => n));
            Assert.Contains(manager.GetAll<Fraction>(), f => f.Name == "Restmüll Start");
            var loaded = manager.GetAll<CollectionPoint>().Single(p => p.Id == point.Id);
            Assert.Equal(new[] { "Start/120", "Start/240" }, loaded.Vats.Select(b => b.Name).OrderBy(n => n));
            Assert.All(loaded.Vats, b => Assert.Equal("Vollservice", b.Service.Name));
        }

        [Fact]
        public void BinsOfACollectionPointComeBack()
        {
            var point = PointWithBins("Ecke");

            var loaded = new PrisatraDatabaseFacade(db.Access).Get<CollectionPoint>(point.Id);

            Assert.Equal(new[] { ("Ecke/120", 120), ("Ecke/240", 240) }, loaded.Vats.Select(b => (b.Name, b.Volume)).OrderBy(b => b.Volume));
            Assert.All(loaded.Vats, b => Assert.Equal(("Restmüll Ecke", "Vollservice", loaded), (b.Fraction.Name, b.Service.Name, b.CollectionPoint)));
        }

        /// <summary>Streets a-b (with a node) and b-c, and the turn from one into the other as the turn window adds it.</summary>
        [Fact]
        public void ARoadNetworkComesBackWithArcsNodesAndConnections()
        {
            var b = new Intersection { Latitude = 48.002, Longitude = 16.001 };
            var first = new Arc { Begin = new Intersection { Latitude = 48.0, Longitude = 16.0 }, End = b };
            first.Nodes.Add(new Node { Latitude = 48.001, Longitude = 16.0 });
            var second = new Arc { Begin = b, End = new Intersection { Latitude = 48.002, Longitude = 16.003 } };
            var network = new RoadNetwork { Name = "Netz " + Guid.NewGuid() };
            network.Add(first);
            network.Add(second);
            first.AddConnection(second, new ArcConnectionAttribute { TurnType = TurnType.RIGHT, Costs = 7 });

            db.Facade.Save(network);
            var loaded = new PrisatraDatabaseFacade(db.Access).Get<RoadNetwork>(network.Id);

            Assert.Equal(network.Select(a => a.Id).OrderBy(i => i), loaded.Select(a => a.Id).OrderBy(i => i));
            var back = loaded.Single(a => a.Id == first.Id);
            Assert.Equal((48.001, 16.0), (Math.Round(Assert.Single(back.Nodes).Latitude, 6), Math.Round(back.Nodes[0].Longitude, 6)));
            var connection = Assert.Single(back.Connections);
            Assert.Equal((48.002, 16.003), (Math.Round(connection.End.Latitude, 6), Math.Round(connection.End.Longitude, 6)));
            Assert.Equal((TurnType.RIGHT, 7), (back.GetConnectionAttributes(connection).TurnType, back.GetConnectionAttributes(connection).Costs));
        }

        [Fact]
        public void ASavedTrackingIsDeleted()
        {
            var file = Path.Combine(Path.GetTempPath(), "Tour7.nmea");
            File.WriteAllLines(file, new[]
            {
                "$GPRMC,120000,A,4800.000,N,01600.000,E,0.0,0.0,130324,,,A*00",
                "$GPRMC,120010,A,4800.060,N,01600.000,E,0.0,0.0,130324,,,A*00",
            });
            var tracking = new TrackingImporter().Import(new NmeaSerializer { IgnoreInvalidPoints = true }, file);
            db.Facade.Save(tracking);
            Assert.Equal(2, new PrisatraDatabaseFacade(db.Access).Get<Tracking>(tracking.Id).Count);

            db.Facade.Delete(tracking);

            Assert.Null(new PrisatraDatabaseFacade(db.Access).Get<Tracking>(tracking.Id));
        }

        /// <summary>Runs one schema update, as the updater does, on a database of its own holding the given older tables; returns the query's rows.</summary>
        private List<object[]> RunUpdate(DatabaseUpdate update, string olderTables, string query)
        {
            Func<string, MySqlConnection> open = name =>
            {
                var connection = new MySqlConnection(new DatabaseAccessConfiguration { DatabaseHostname = db.Access.DatabaseHostname, DatabasePort = db.Access.DatabasePort, DatabaseUsername = db.Access.DatabaseUsername, DatabasePassword = db.Access.DatabasePassword, DatabaseName = name, UseSsl = false }.ToMySqlConnectionString());
                connection.Open();
                return connection;
            };
            var database = db.Access.DatabaseName + "_update";
            using (var server = open("mysql"))
                new MySqlCommand($"DROP DATABASE IF EXISTS `{database}`; CREATE DATABASE `{database}`", server).ExecuteNonQuery();
            var rows = new List<object[]>();
            try
            {
                using (var connection = open(database))
                {
                    new MySqlCommand($"CREATE TABLE system (attribute VARCHAR(50), value VARCHAR(50)); INSERT INTO system VALUES ('version', '{update.Version - 1}'); {olderTables}", connection).ExecuteNonQuery();
                    update.ExecuteUpdate(connection);
                    using (var reader = new MySqlCommand(query, connection).ExecuteReader())
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                }
            }
            finally
            {
                using (var server = open("mysql"))
                    new MySqlCommand($"DROP DATABASE `{database}`", server).ExecuteNonQuery();
            }
            return rows;
        }

        /// <summary>Update 96 moves the vehicles' IMEIs into devices; two vehicles may share a name.</summary>
        [Fact]
        public void Update96KeepsTheImeiOfEachVehicleWhenTwoShareAName()
        {
            var devices = RunUpdate(new DatabaseUpdate96(),
                "CREATE TABLE vehicle (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(255), imei VARCHAR(255)) ENGINE = InnoDB;" +
                "CREATE TABLE vehicle_history (id_vehicle INT);" +
                "INSERT INTO vehicle (name, imei) VALUES ('LKW 1', '111'), ('LKW 1', '222'), ('LKW 2', '333');",
                "SELECT d.IMEI, v.name FROM device d JOIN vehicle v ON v.id = d.id_vehicle ORDER BY d.IMEI");

            Assert.Equal(new[] { "111 LKW 1", "222 LKW 1", "333 LKW 2" }, devices.Select(d => d[0] + " " + d[1]));
        }

        /// <summary>Update 167 moves a collection point's additional addresses into their own table, then drops the text.</summary>
        [Fact]
        public void Update167KeepsTheAddressesAfterAnEntryItCannotRead()
        {
            var addresses = RunUpdate(new DatabaseUpdate167(),
                "CREATE TABLE collectionpoint (id INT AUTO_INCREMENT PRIMARY KEY, street VARCHAR(255), housenumber VARCHAR(255), topnumber VARCHAR(255), zipcode VARCHAR(255), city VARCHAR(255), country INT, additional_addresses TEXT) ENGINE = InnoDB;" +
                "INSERT INTO collectionpoint (street, housenumber, topnumber, zipcode, city, country, additional_addresses) VALUES ('Hauptstraße', '1', '', '1010', 'Wien', 1, 'Hauptstraße 3;,,;Nebengasse 2, 1020 Wien');",
                "SELECT street, housenumber, zipcode FROM cp_additional_address ORDER BY id");

            Assert.Equal(new[] { "Hauptstraße 3 1010", "Nebengasse 2 1020" }, addresses.Select(a => a[0] + " " + a[1] + " " + a[2]));
        }

        /// <summary>Update 221 drops the orders' execution vehicle, whose foreign key still stands.</summary>
        [Fact]
        public void Update221DropsTheExecutionVehicleWithItsForeignKey()
        {
            var columns = RunUpdate(new DatabaseUpdate221(),
                "CREATE TABLE vehicle (id INT AUTO_INCREMENT PRIMARY KEY) ENGINE = InnoDB;" +
                "CREATE TABLE bulky_waste_order (id INT AUTO_INCREMENT PRIMARY KEY, execution_date DATETIME, execution_vehicle_id INT, state INT, comment TEXT, sequence INT) ENGINE = InnoDB;" +
                "ALTER TABLE bulky_waste_order ADD CONSTRAINT FK_bulky_waste_order_vehicle_executed FOREIGN KEY FK_bulky_waste_order_vehicle_executed (execution_vehicle_id) REFERENCES vehicle (id) ON DELETE SET NULL;" +
                "CREATE TABLE bulky_waste_order_item (id INT AUTO_INCREMENT PRIMARY KEY) ENGINE = InnoDB;",
                "SELECT column_name FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'bulky_waste_order' ORDER BY ordinal_position");

            Assert.Equal(new[] { "id", "order_number", "invoice_external_id", "external_number" }, columns.Select(c => (string)c[0]));
        }
    }
}
