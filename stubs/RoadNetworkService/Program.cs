// Stand-in of the road network web service: starts the loopback server with the settings of App.config.
using System;
using System.Configuration;
using System.Threading;

namespace RoadNetworkService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = ConfigurationManager.AppSettings["Prefix"];
            var gipDataSetPath = ConfigurationManager.AppSettings["GipDataSetPath"];
            var osmFilePath = ConfigurationManager.AppSettings["OsmFilePath"];
            using (var server = new RoadNetworkServer(prefix, gipDataSetPath, osmFilePath, ConfigurationManager.AppSettings["GridPath"]))
            {
                server.Start();
                Console.WriteLine($"Road network service stand-in listening on {prefix}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
