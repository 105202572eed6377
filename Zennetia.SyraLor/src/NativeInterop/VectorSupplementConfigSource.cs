/*
 * Provides the config source for "vectorsupplement.config", with VectorSupplementLoader.TryReload
 * as the reload callback. The primary copy lives in the reloader's shared config directory and the
 * backup copy lives in the data set root directory. The two hooks only log after the reloader has
 * applied new contents.
 */
using System.IO;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server.Config;

namespace NativeInterop
{
	internal class VectorSupplementConfigSource : ConfigSource
	{
		/// <summary>
		/// Used both as the data store key and as the file name in the primary and backup paths.
		/// </summary>
		internal const string ConfigFileName = "vectorsupplement.config";

		public VectorSupplementConfigSource()
			: base(VectorSupplementLoader.TryReload)
		{
			ConfigFile = new ConfigFile(
				ConfigFileName,
				Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, ConfigFileName),
				Path.Combine(DataSetRegistry.RootDirectory, ConfigFileName));
		}

		public override string Name
		{
			get { return "VectorSupplementConfigSource"; }
		}

		public override void DidReloadPrimary()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary vector supplement config file {0}", ConfigFile.PrimaryPath);
		}

		public override void DidReloadBackup()
		{
			GeoStreamSettings.GeoStreamLog.Info("Successfully loaded backup vector supplement config file {0}", ConfigFile.PrimaryPath);
		}
	}
}
