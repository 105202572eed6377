using System.IO;
using System.Xml;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server.Config;

namespace NativeInterop
{
    /// <summary>
    /// The traffic configuration of the GeoStream server (traffic.config), loaded by
    /// <see cref="TrafficRegistry.LoadConfig"/> from the primary config folder or the data root.
    /// </summary>
    internal class TrafficConfigSource : ConfigSource
    {
        internal const string ConfigFileName = "traffic.config";

        public TrafficConfigSource()
            : base(TrafficRegistry.LoadConfig)
        {
            ConfigFile = new ConfigFile(
                ConfigFileName,
                Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, ConfigFileName),
                Path.Combine(DataSetRegistry.RootDirectory, ConfigFileName));
        }

        public override string Name
        {
            get { return "TrafficConfigSource"; }
        }

        public override void DidReloadPrimary()
        {
            GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary traffic config file {0}", ConfigFile.PrimaryPath);
        }

        public override void DidReloadBackup()
        {
            GeoStreamSettings.GeoStreamLog.Info("Successfully loaded backup traffic config file {0}", ConfigFile.BackupPath);
        }
    }

    /// <summary>Reads optional attributes of the traffic configuration.</summary>
    internal static class TrafficConfigAttribute
    {
        /// <summary>The value of an attribute; null when the attribute is missing.</summary>
        internal static string ValueOrNull(XmlAttribute attribute)
        {
            return attribute == null ? null : attribute.Value;
        }
    }
}
