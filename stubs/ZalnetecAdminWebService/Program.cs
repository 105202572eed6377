// Stand-in of the admin web service: starts the loopback server with the settings of App.config.
using System;
using System.Configuration;
using System.Threading;

namespace ZalnetecAdminWebService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            var access = new DatabaseAccess
            {
                Server = settings["DatabaseServer"],
                Port = int.Parse(settings["DatabasePort"]),
                Database = settings["DatabaseName"],
                Username = settings["DatabaseUsername"],
                Password = settings["DatabasePassword"]
            };
            var addresses = new ServiceAddresses
            {
                GeocodingWebServiceApi = settings["GeocodingWebServiceApi"],
                AwmWebServiceUrl = settings["AwmWebServiceUrl"],
                AwmWebDownloadUrl = settings["AwmWebDownloadUrl"]
            };
            using (var server = new AdminServer(settings["Prefix"], access, addresses, settings["DataDirectory"],
                bool.Parse(settings["IsAdmin"]), settings["Uac"]))
            {
                server.Start();
                Console.WriteLine($"Admin web service stand-in listening on {settings["Prefix"]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
