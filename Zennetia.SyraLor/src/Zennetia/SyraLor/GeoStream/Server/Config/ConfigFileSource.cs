using System.IO;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	/// <summary>
	/// The server's layers.config, read from the primary config directory with a copy under the
	/// data set root as backup; Tile.TryLoadLayers parses it.
	/// </summary>
	internal class ConfigFileSource : ConfigSource
	{
		internal const string ConfigFileName = "layers.config";

		public ConfigFileSource()
			: base(Tile.TryLoadLayers)
		{
			ConfigFile = new ConfigFile(
				ConfigFileName,
				Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, ConfigFileName),
				Path.Combine(DataSetRegistry.RootDirectory, ConfigFileName));
		}

		public override string Name
		{
			get { return "LayersConfigSource"; }
		}

		/// <summary>
		/// Whether a layers.config has been loaded.
		/// </summary>
		internal bool HasConfig
		{
			get { return LastReloadStatus != ReloadResult.Failure; }
		}

		public override void DidReloadPrimary()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary layers config file {0}", ConfigFile.PrimaryPath);
		}

		public override void DidReloadBackup()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded backup layers config file {0}", ConfigFile.BackupPath);
		}
	}
}
