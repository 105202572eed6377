// Stand-in of the elevation web service: starts the loopback server with the settings of App.config.
using System;
using System.Configuration;
using System.Threading;

namespace ElevationService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = ConfigurationManager.AppSettings["Prefix"];
            var grid = ElevationGrid.Load(ConfigurationManager.AppSettings["GridPath"]);
            using (var server = new ElevationServer(prefix, grid))
            {
                server.Start();
                Console.WriteLine($"Elevation service stand-in listening on {prefix}elevation/json");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
