/*
 * Supplies one process-wide statsd client. By default this client discards every timing, counter
 * and send. If the "StatsdPlugin" app setting names a plugin, the static constructor tries to load
 * it once, before StatsdClient is first read. The internal setter can replace the client
 * afterwards.
 */
using System;
using System.Configuration;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server.Statsd;

namespace NativeInterop
{
    internal class NullStatsdClient : IStatsdClient
    {
        public void AddTiming(string statsdKey, TimeSpan duration)
        {
            // do nothing
        }

        public void IncreaseCounter(string statsdKey)
        {
            // do nothing
        }

        public void Send()
        {
            // do nothing
        }
    }

    internal static class StatsdClientProvider
    {
        static IStatsdClient statsdClient;
        public static IStatsdClient StatsdClient { get { return statsdClient; } internal set { statsdClient = value; } }
        static StatsdClientProvider()
        {
            statsdClient = new NullStatsdClient();
            string pluginName = ConfigurationManager.AppSettings["StatsdPlugin"];
            if (!String.IsNullOrEmpty(pluginName))
            {
                // The path has the form BinDirectory/name.dll. The do-nothing client stays in
                // place unless TryLoadPlugin invokes the callback with a loaded client.
                string pluginPath = String.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, pluginName);
                GeoStreamSettings.TryLoadPlugin<IStatsdClient>(pluginPath, client => statsdClient = client);
            }
        }
    }
}
