using System.IO;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server.Config;

namespace NativeInterop
{
	/// <summary>
	/// The server's repository.config naming its data sets, read from the primary config
	/// directory with a copy under the data set root as backup; DataSetRegistry.TryLoad parses it.
	/// </summary>
	internal class RepositoryConfigSource : ConfigSource
	{
		internal const string ConfigFileName = "repository.config";

		public RepositoryConfigSource()
			: base(DataSetRegistry.TryLoad)
		{
			ConfigFile = new ConfigFile(
				ConfigFileName,
				Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, ConfigFileName),
				Path.Combine(DataSetRegistry.RootDirectory, ConfigFileName));
		}

		public override string Name
		{
			get { return "RepositoryConfigSource"; }
		}

		public override void DidReloadPrimary()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary repository config file {0}", ConfigFile.PrimaryPath);
		}

		public override void DidReloadBackup()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded backup repository config file {0}", ConfigFile.BackupPath);
		}
	}
}
