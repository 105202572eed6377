// Stand-in of the geocoding web service: starts the loopback server with the settings of App.config.
using System;
using System.Configuration;
using System.Threading;

namespace GeocodingService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = ConfigurationManager.AppSettings["Prefix"];
            using (var server = new GeocodingServer(prefix, AddressBook.Load(ConfigurationManager.AppSettings["OsmFilePath"])))
            {
                server.Start();
                Console.WriteLine($"Geocoding service stand-in listening on {prefix}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
