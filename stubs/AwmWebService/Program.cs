// Stand-in of the awm web service: starts the loopback server with the settings of App.config.
using System;
using System.Configuration;
using System.Threading;

namespace AwmWebServiceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = ConfigurationManager.AppSettings["Prefix"];
            using (var server = new AwmWebServer(prefix, ConfigurationManager.AppSettings["ConnectionString"]))
            {
                server.Start();
                Console.WriteLine($"awm web service stand-in listening on {prefix}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
