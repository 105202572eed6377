using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	/// <summary>
	/// A set of config files that the reloader fetches and that one loader function parses: the
	/// primary copy first, the backup copy when the primary fails.
	/// </summary>
	[Unobfuscated]
	internal abstract class ConfigSource
	{
		private readonly Func<string, bool> _loader;
		private List<ConfigFile> _files;

		protected ConfigSource(Func<string, bool> loader)
		{
			_loader = loader;
			LastReloadStatus = ReloadResult.Failure;
		}

		public abstract string Name { get; }

		/// <summary>
		/// The single file of a one-file source; sources with several files override Files.
		/// </summary>
		protected internal ConfigFile ConfigFile { get; protected set; }

		public virtual List<ConfigFile> Files
		{
			get
			{
				if (_files == null)
				{
					_files = new List<ConfigFile>();
					if (ConfigFile != null) _files.Add(ConfigFile);
				}
				return _files;
			}
		}

		public ReloadResult LastReloadStatus { get; private set; }

		public virtual ReloadResult TryReload()
		{
			ReloadResult result = ReloadResult.Failure;
			if (ConfigFile != null)
			{
				if (ConfigFile.PrimaryPath != null && _loader(ConfigFile.PrimaryPath))
					result = ReloadResult.ReloadedPrimary;
				else if (ConfigFile.BackupPath != null && _loader(ConfigFile.BackupPath))
					result = ReloadResult.ReloadedBackup;
			}
			LastReloadStatus = result;
			return result;
		}

		public abstract void DidReloadPrimary();

		public abstract void DidReloadBackup();
	}
}
