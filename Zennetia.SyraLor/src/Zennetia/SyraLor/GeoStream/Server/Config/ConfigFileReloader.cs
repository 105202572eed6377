/*
 * Keeps a process-wide set of config sources in sync with a plugin-provided data store. It loads
 * the plugin named by the "ConfigPlugin" app setting to get the store, and only enables reloading
 * when a store is obtained. On each timer tick it fetches every source's files by name and writes
 * the ones that changed into the primary paths. It then asks the source to reload, and after a
 * successful primary load it copies the primaries over the backups. The singleton is built lazily
 * on first access to Instance, unless Use swaps in another logger and plugin loader first.
 */
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Util;
using NativeInterop;
using System;
using System.Configuration;
using System.Web.Hosting;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	[Unobfuscated]
	internal class ConfigFileReloader
	{
		private const string PluginKey = "ConfigPlugin";
		private const string SkipPluginCheckKey = "SkipConfigPluginCheck";
		private const string ConfigReloadIntervalKey = "ConfigReloadInterval";
		private const int DefaultReloadInterval = 60;
		internal const string PrimaryConfigDir = "SharedConfig";

		/// <summary>
		/// Falls back to the working directory when there is no ASP.NET hosting environment, where
		/// MapPath returns null.
		/// </summary>
		internal readonly string BaseDir = HostingEnvironment.MapPath("~") ?? Directory.GetCurrentDirectory();
		internal readonly string PrimaryConfigDirFullPath;

		private readonly Set<ConfigSource> _sources = new Set<ConfigSource>();
		private int _reloadInterval = DefaultReloadInterval;
		private Timer _reloadTimer;
		private readonly ILogger _logger;
		private readonly TryLoadPluginFunc _tryLoadPlugin;

		private ConfigFileReloader(ILogger logger, TryLoadPluginFunc pluginLoader)
		{
			_logger = logger;
			_tryLoadPlugin = pluginLoader;

			// The data store must be set up before the next statement, because
			// SupportsConfigReloading, and with it the primary directory, depends on whether the
			// plugin supplied a store.
			if (!SkipConfigPluginCheck())
				InitializeDataStore();

			// Without a store, primary paths resolve directly under the site root rather than
			// under "SharedConfig".
			PrimaryConfigDirFullPath = SupportsConfigReloading
				? Path.Combine(BaseDir, PrimaryConfigDir)
				: BaseDir;

			if (SupportsConfigReloading)
			{
				SetReloadIntervalFromConfig();
				AddConfigSource(new SharedConfigSource());
				Start();
			}
		}

		#region Static methods

		private static LazyValue<ConfigFileReloader> _instance = new LazyValue<ConfigFileReloader>(
			() => new ConfigFileReloader(GeoStreamSettings.GeoStreamLog, TryLoadPlugin));

		[Unobfuscated]
		public static ConfigFileReloader Instance
		{
			get { return _instance.Value; }
		}

		[Unobfuscated]
		public static void Use(ILogger logger, TryLoadPluginFunc pluginLoader)
		{
			// Replaces the lazy holder, so the next read of Instance builds a reloader with these
			// arguments instead of the defaults.
			_instance = new LazyValue<ConfigFileReloader>(() => new ConfigFileReloader(logger, pluginLoader));
		}

		private static void TryLoadPlugin(string pluginKey, Action<IDataStore<string>> onSuccess, object[] args)
		{
			var pluginName = ConfigurationManager.AppSettings[pluginKey];
			// With no plugin configured, onSuccess is never called, so DataStore stays null and
			// reloading stays off.
			if (String.IsNullOrEmpty(pluginName)) return;

			var pluginPath = String.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, pluginName);
			GeoStreamSettings.TryLoadPlugin(pluginPath, onSuccess, args);
		}

		#endregion Static methods

		#region Instance properties

		[Unobfuscated]
		public delegate void TryLoadPluginFunc(string pluginKey, Action<IDataStore<string>> onSuccess, object[] args);

		internal IDataStore<string> DataStore { get; set; }

		internal List<ConfigSource> Sources
		{
			// Returns a copy, so a foreach over it is not disturbed by AddConfigSource calls made
			// during the loop.
			get { return new List<ConfigSource>(_sources); }
		}

		internal bool SupportsConfigReloading
		{
			get { return DataStore != null; }
		}

		#endregion Instance properties

		#region Instance methods

		private void Start()
		{
			// The timer is one-shot (an infinite period) and is re-armed only after
			// ReloadAllSources returns, so reloads never overlap even when one runs longer than
			// the interval.
			_reloadTimer = new Timer(
				_ =>
				{
					ReloadAllSources();
					_reloadTimer.Change(TimeUntilNextMultipleOfReloadInterval, TimeSpan.FromMilliseconds(-1));
				}, null, TimeUntilNextMultipleOfReloadInterval, TimeSpan.FromMilliseconds(-1));
		}

		private TimeSpan TimeUntilNextMultipleOfReloadInterval
		{
			get
			{
				// Aligns ticks to multiples of the interval counted from UTC midnight. For
				// example, with a 60-minute interval at 10:25 UTC, TotalMinutes is 625, 625 % 60 =
				// 25, and the next tick is due in 35 minutes, at 11:00.
				return TimeSpan.FromMinutes(_reloadInterval - (DateTime.UtcNow.TimeOfDay.TotalMinutes % _reloadInterval));
			}
		}

		private void InitializeDataStore()
		{
			// The plugin receives the logger and these setting key names as constructor arguments.
			object[] pluginArgs = { _logger, "ConfigBucket", "ConfigServiceURL", "ConfigVersion"};
			_tryLoadPlugin(PluginKey, store => DataStore = store, pluginArgs);
		}

		private bool SkipConfigPluginCheck()
		{
			return GeoStreamSettings.IsConfigKeyTrue(SkipPluginCheckKey);
		}

		private void SetReloadIntervalFromConfig()
		{
			var rawValue = ConfigurationManager.AppSettings[ConfigReloadIntervalKey];
			int value;
			// Rejects missing, non-numeric, zero and negative values, which also prevents a modulo
			// by zero in TimeUntilNextMultipleOfReloadInterval.
			if (!String.IsNullOrEmpty(rawValue) && int.TryParse(rawValue, out value) && value > 0)
				_reloadInterval = value;
			else
				_logger.Info("Invalid reload interval given in config; using default interval of {0} minutes", DefaultReloadInterval);
		}

		[Unobfuscated]
		public void AddConfigSource(ConfigSource source)
		{
			_sources.Add(source);

			if (SupportsConfigReloading)
			{
				try
				{
					// The first load runs right away rather than waiting for the first tick. If it
					// fails, the source stays registered and is retried on each tick.
					ReloadSource(source);
				}
				catch (Exception e)
				{
					_logger.LogException(e, "{0}: exception thrown during initial load", source.Name);
				}
			}
		}

		internal void ReloadAllSources()
		{
			foreach (var source in Sources)
			{
				_logger.Info("{0}: Reloading config files", source.Name);

				try
				{
					ReloadSource(source);
				}
				catch (Exception e)
				{
					_logger.LogException(e, "{0}: Exception thrown while loading config files from S3.", source.Name);
				}
			}
		}

		private void ReloadSource(ConfigSource source)
		{
			var freshConfigFiles = new Dictionary<ConfigFile, string>();
			// Collects only the files the store returned. For a file the store lacks, a missing
			// primary is seeded from the backup, and File.Copy throws if the backup is also
			// missing, which aborts this source's reload.
			foreach (var configFile in source.Files)
			{
				string contents;
				if (DataStore.TryGet(configFile.Name, out contents))
					freshConfigFiles[configFile] = contents;
				else
				{
					_logger.Info("{0}: File {1} not found in data store", source.Name, configFile.Name);
					if (!File.Exists(configFile.PrimaryPath))
						File.Copy(configFile.BackupPath, configFile.PrimaryPath);
				}
			}

			// If no fetched content differs from the primary on disk, TryReload is skipped. This
			// also covers the case where the store returned nothing at all.
			if (!freshConfigFiles.Keys.Any(cf => FileHasChanged(cf, freshConfigFiles[cf])))
			{
				_logger.Info("{0}: No config files have changed", source.Name);
				return;
			}

			// Files are written before TryReload so the source's loader reads the new contents
			// from the primary paths.
			WriteAllFiles(source, freshConfigFiles);

			var reloadResult = source.TryReload();
			switch (reloadResult)
			{
				case ReloadResult.ReloadedPrimary:
					{
						// Backups are refreshed only after a successful primary load, so contents
						// that failed to load never replace the last working backup.
						OverwriteBackups(source);

						_logger.Info("{0}: Successfully reloaded primary config files", source.Name);
						source.DidReloadPrimary();
						break;
					}
				case ReloadResult.ReloadedBackup:
					{
						_logger.Warn("{0}: Failed to load config files from S3 (or they have not yet been downloaded). Using backup config files instead.", source.Name);
						source.DidReloadBackup();
						break;
					}
				default:
					_logger.Error("{0}: Failed to reload backup config files", source.Name);
					break;
			}
		}

		private void OverwriteBackups(ConfigSource source)
		{
			foreach (var configFile in source.Files)
			{
				try
				{
					// A failure on one file is logged and does not stop the backups of the
					// remaining files.
					File.Copy(configFile.PrimaryPath, configFile.BackupPath, overwrite: true);
				}
				catch (Exception e)
				{
					_logger.LogException(e, "{0}: Exception thrown while backing up config file {1}", source.Name, configFile.Name);
				}
			}
		}

		private void WriteAllFiles(ConfigSource source, Dictionary<ConfigFile, string> contents)
		{
			foreach (var configFile in contents.Keys)
			{
				if (!FileHasChanged(configFile, contents[configFile]))
					continue;

				_logger.Info("{0}: Config file {1} has changed; reloading", source.Name, configFile.Name);

				// Creates the shared config directory on first use.
				Directory.CreateDirectory(Path.GetDirectoryName(configFile.PrimaryPath));
				File.WriteAllText(configFile.PrimaryPath, contents[configFile]);
			}
		}

		private bool FileHasChanged(ConfigFile file, string contents)
		{
			// Compares the full text, and a missing primary always counts as changed.
			return !File.Exists(file.PrimaryPath) || File.ReadAllText(file.PrimaryPath) != contents;
		}

		#endregion Instance methods
	}
}
