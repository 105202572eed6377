using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Database.Updates;
using Zalnetec.Library.Database;
using Zalnetec.Library.Xml;
using AdminClient = zalnetec.awm.Protocols.ZalnetecAdmin.ZalnetecAdminWebService;

namespace awm.Tests
{
    [Collection("Database")]
    public class DatabaseLoginTests
    {
        private readonly DatabaseSchemaFixture db;
        public DatabaseLoginTests(DatabaseSchemaFixture db) { this.db = db; }

        [Fact]
        public void LoginHandsANewUserTheDatabaseAccessAndTheStandInsAddresses()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var access = new ZalnetecAdminWebService.DatabaseAccess { Server = db.Access.DatabaseHostname, Port = db.Access.DatabasePort, Database = db.Access.DatabaseName, Username = db.Access.DatabaseUsername, Password = db.Access.DatabasePassword };
            var addresses = new ZalnetecAdminWebService.ServiceAddresses { GeocodingWebServiceApi = "http://127.0.0.1:5085/api", AwmWebServiceUrl = "http://127.0.0.1:5084/api/awm-desktop/", AwmWebDownloadUrl = "http://127.0.0.1:5084/api/files/" };
            using (var admin = new ZalnetecAdminWebService.AdminServer(server + "/", access, addresses, Path.Combine(Path.GetTempPath(), "awm-admin-test"), true, ""))
            {
                admin.Start();
                // as LoginXUI through Impl.CreateWithWebService, without the window
                var client = new AdminClient(server);
                var login = client.Login("kunde", Guid.NewGuid().ToString("N"), "geheim", Environment.MachineName, Environment.UserName, "1.0.0.0");
                var settings = string.IsNullOrEmpty(login.Settings) ? PrisatraLibraryConfiguration.Instance : (PrisatraLibraryConfiguration)XmlService.Read(typeof(PrisatraLibraryConfiguration), login.Settings);
                settings.Migration();
                Assert.Equal("http://127.0.0.1:5085/api", settings.Maps.GeocodingWebServiceApi);
                Assert.Equal("http://127.0.0.1:5084/api/awm-desktop/", settings.Developer.AwmWebServiceUrl);
                var facade = new PrisatraDatabaseFacade(new DatabaseAccessConfiguration
                {
                    DatabaseHostname = login.DatabaseAccess.Server,
                    DatabaseName = login.DatabaseAccess.Database,
                    DatabaseUsername = login.DatabaseAccess.Username,
                    DatabasePassword = login.DatabaseAccess.Password,
                    DatabasePort = login.DatabaseAccess.Port,
                    UseSsl = false
                });
                Assert.Equal(new AwmDatabaseUpdater(db.Access).SupportedVersion, facade.GetInstalledVersion());
                Assert.False(string.IsNullOrEmpty(login.SessionToken));
                client.Logout(login.SessionToken);
            }
        }
    }
}
