using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;
using MySql.Data.MySqlClient;
using Xunit;
using zalnetec.awm;
using zalnetec.awm.Configuration;
using zalnetec.awm.Planning.Clustering.Export;
using zalnetec.awm.Vehicles;
using zalnetec.awm.WebService;
using Zalnetec.Library.Database;
using AdminClient = zalnetec.awm.Protocols.ZalnetecAdmin.ZalnetecAdminWebService;

namespace awm.Tests
{
    /// <summary>
    /// awm's web service client (AwmWebService) against the stand-in on the test database, signed in
    /// through the admin web service stand-in as after awm's login.
    /// </summary>
    [Collection("Database")]
    public class ProtocolsAwmWebServiceTests : IDisposable
    {
        private readonly DatabaseSchemaFixture db;
        private readonly AwmWebServiceStandIn.AwmWebServer server;
        private readonly ZalnetecAdminWebService.AdminServer admin;

        internal static string FreeUrl()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        public ProtocolsAwmWebServiceTests(DatabaseSchemaFixture db)
        {
            // AwmWebService encodes with System.Web's HttpUtility: Mono's looks up its encoder in the web
            // configuration, which then takes over the process's appSettings. The default encoder needs none.
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
            this.db = db;
            string url = FreeUrl(), adminUrl = FreeUrl();
            server = new AwmWebServiceStandIn.AwmWebServer(url + "api/awm-desktop/", db.Access.ToMySqlConnectionString());
            admin = new ZalnetecAdminWebService.AdminServer(adminUrl, new ZalnetecAdminWebService.DatabaseAccess(), new ZalnetecAdminWebService.ServiceAddresses(), Path.GetTempPath(), true, "");
            server.Start();
            admin.Start();
            PlanningResources.Get();
            Impl.Instance.Account = new PrisatraCustomerAccount { Server = adminUrl, Customer = "kunde", Username = "anna" };
            Impl.Instance.ZalnetecAdmin = new AdminClient(adminUrl);
            PrisatraLibraryConfiguration.Instance.Developer.AwmWebServiceUrl = url + "api/awm-desktop/";
            PrisatraLibraryConfiguration.Instance.Developer.AwmWebDownloadUrl = url + "api/files/";
        }

        public void Dispose()
        {
            server.Dispose();
            admin.Dispose();
        }

        private void Sql(string sql)
        {
            using (var connection = new MySqlConnection(db.Access.ToMySqlConnectionString()))
            {
                connection.Open();
                new MySqlCommand("SET FOREIGN_KEY_CHECKS = 0; " + sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>The vehicle's collection and weighing events of a day; the service refuses a call without user.</summary>
        [Fact]
        public void EventsOfAVehicleAndDayComeFromTheDatabase()
        {
            Sql(@"INSERT INTO collection_event (id, time, weight, chipnumber, chipnumber_alternative, latitude, longitude, id_vehicle) VALUES
                (1, '2024-03-13 07:00:00', 12.5, 'C1', '', 48.1, 16.3, 7), (2, '2024-03-13 08:00:00', 9, 'C2', '', 48.2, 16.4, 8), (3, '2024-03-15 07:00:00', 3, 'C3', '', 48.1, 16.3, 7);
                INSERT INTO weighing_event (id, time, weight_net, vehicle_id, tour_id, fraction_id, weighing_event_type) VALUES
                (1, '2024-03-13 12:00:00', 8.5, 7, 3, 2, 1), (2, '2024-03-13 13:00:00', 4, 8, 3, 2, 1)");
            var client = new AwmWebService();
            var vehicle = new Vehicle { Id = 7 };
            DateTime from = new DateTime(2024, 3, 13), until = from.AddDays(1);

            var collection = Assert.Single(client.GetCollectionEvents(from, until, vehicle));
            Assert.Equal(("C1", 12.5m, from.AddHours(7)), (collection.Chipnumber, collection.Weight, collection.Time));
            Assert.Equal(8.5, Assert.Single(client.GetWeighingEvents(from, until, vehicle)).WeightNet);

            Impl.Instance.Account.Username = "";
            Assert.Contains("Token werden benötigt", Assert.Throws<Exception>(() => client.GetCollectionEvents(from, until)).Message);
        }

        /// <summary>The notes screen's TortaTix import uploads the chosen .xlsx (a header row, then a note a row).</summary>
        [Fact]
        public void TortaTixNotesAreReadFromTheXlsxFile()
        {
            var file = Path.GetTempFileName() + ".xlsx";
            using (var workbook = new XLWorkbook())
            {
                workbook.AddWorksheet("Notizen").Cell(1, 1).InsertData(new[]
                {
                    new object[] { "Zeit", "Breite", "Länge", "Gruppe", "Text" },
                    new object[] { new DateTime(2024, 3, 13, 7, 15, 0), 48.21, 16.37, "Fahrer", "Tonne fehlt; Hof" },
                    new object[] { new DateTime(2024, 3, 13, 8, 0, 0), 48.22, 16.38, "Disposition", "Zufahrt gesperrt" }
                });
                workbook.SaveAs(file);
            }

            var notes = new AwmWebService().ImportTortaTixNotes(file);
            Assert.Equal(new[] { ("Fahrer", "Tonne fehlt; Hof", 48.21, 16.37, 7), ("Disposition", "Zufahrt gesperrt", 48.22, 16.38, 8) },
                notes.Select(n => (n.Group, n.Description, Math.Round(n.Position.Lat, 5), Math.Round(n.Position.Lon, 5), n.CreationDate.Hour)));

            File.WriteAllText(file, "keine Excel-Datei");
            Assert.StartsWith("Fehler am Server", Assert.Throws<Exception>(() => new AwmWebService().ImportTortaTixNotes(file)).Message);
        }

        [Fact]
        public async Task TheTourFolderMadeOfTheRequestIsDownloadedByItsId()
        {
            var request = new TourFolderExportRequest();
            request.Data.Add(new TourFolderExportCluster { ClusterId = 4, Images = { "karte1.png", "karte2.png" } });
            var client = new AwmWebService();

            var (name, bytes) = await client.DownloadFile(await client.GetTourFolderExportGuid(request));

            Assert.Equal("Tourmappe.csv", name);
            Assert.Equal("Abfuhrgebiet;Bilder\r\n4;karte1.png,karte2.png\r\n", Encoding.UTF8.GetString(bytes));
            await Assert.ThrowsAsync<Exception>(() => client.DownloadFile("unbekannt"));
        }

        [Fact]
        public async Task TheSapSyncReportsAStepPerClusterByItsName()
        {
            Sql("INSERT INTO tour (id, name) VALUES (51, 'Nord'), (52, 'Süd'); INSERT INTO cluster (id, id_tour) VALUES (41, 51), (42, 52)");
            var steps = new List<string>();

            await new AwmWebService().SyncContainerPlansBackToSap(new[] { 42, 41 }, steps.Add);

            Assert.Equal(new[] { "Abfuhrgebiet 'Süd' (42) an SAP übertragen", "Abfuhrgebiet 'Nord' (41) an SAP übertragen" }, steps);
            await Assert.ThrowsAsync<Exception>(() => new AwmWebService().SyncContainerPlansBackToSap(new[] { 99 }, steps.Add));
        }
    }
}
