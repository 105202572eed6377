/*
 * Provides the config source for the GeoStream settings file, whose name comes from the
 * "GeoStreamConfig" app setting. The constructor passes
 * GeoStreamSettings.TryLoadGeoStreamConfigFile to the base class as the reload callback. It then
 * registers one ConfigFile, whose primary copy lives in the reloader's shared config directory and
 * whose backup copy lives in the web application root. The two Did* hooks only log after the
 * reloader has applied a primary or backup copy.
 */
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server.Config;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;

namespace NativeInterop
{
	internal class GeoStreamSettingsConfigSource : ConfigSource
	{
		public GeoStreamSettingsConfigSource()
			: base(GeoStreamSettings.TryLoadGeoStreamConfigFile)
		{
			// A missing or empty setting leaves a placeholder ConfigFile with null paths that is
			// never added to Files, so the reloader has nothing to fetch or copy for this source.
			var configFileName = ConfigurationManager.AppSettings["GeoStreamConfig"];
			if (string.IsNullOrEmpty(configFileName))
			{
				ConfigFile = new ConfigFile("GeoStreamConfig", null, null);
				return;
			}
			// Both paths share the configured file name, so the reloader can fetch it from the
			// data store by name and copy between the two locations.
			ConfigFile = new ConfigFile(configFileName,
				               Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, configFileName),
				               Path.Combine(HttpRuntime.AppDomainAppPath, configFileName)
				               );
			// Only files in this list are fetched, written, backed up and shown on the config
			// page.
			Files.Add(ConfigFile);
		}

		public override string Name
		{
			get { return "GeoStreamSettingsSource"; }
		}

		/// <summary>
		/// Filled once by the constructor and returned as-is by Files.
		/// </summary>
		private readonly List<ConfigFile> _files = new List<ConfigFile>();

		public override List<ConfigFile> Files
		{
			get { return _files; }
		}

		public override void DidReloadPrimary()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary geostream config file {0}", ConfigFile.PrimaryPath);
		}

		public override void DidReloadBackup()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary geostream config file {0}", ConfigFile.BackupPath);
		}
	}
}
