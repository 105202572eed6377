using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream.Server.Config;

namespace Zennetia.SyraLor.GeoStream
{
	/// <summary>
	/// The settings of the GeoStream server and its logs. A setting is read from the GeoStream
	/// config file (the file named by the appSetting "GeoStreamConfig", holding &lt;add key=""
	/// value=""/&gt; elements) and else from the appSettings of the web.config.
	/// </summary>
	public static class GeoStreamSettings
	{
		static volatile Dictionary<string, string> configFileSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static readonly EventLogger GeoStreamLog = new EventLogger();
		public static readonly EventLogger WMSLogger = new EventLogger();
		public static readonly EventLogger RequestLogger = new EventLogger();
		public static readonly EventLogger FailedGeoCodeLogger = new EventLogger();
		public static readonly EventLogger GeocodingLogger = new EventLogger();
		public static readonly EventLogger LiveStatsLogger = new EventLogger();

		static GeoStreamSettings()
		{
			var source = new GeoStreamSettingsConfigSource();
			ConfigFileReloader.Instance.AddConfigSource(source);
			source.TryReload();
		}

		static string RootDirectory
		{
			get { return HostingEnvironment.MapPath("~") ?? Directory.GetCurrentDirectory(); }
		}

		/// <summary>
		/// Loads the key/value settings of the GeoStream config file; false when it is missing or
		/// cannot be read, leaving the settings as they were.
		/// </summary>
		internal static bool TryLoadGeoStreamConfigFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
			try
			{
				var document = new XmlDocument { XmlResolver = null };
				document.Load(path);
				var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (XmlElement add in document.SelectNodes("//add"))
				{
					settings[add.GetAttribute("key")] = add.GetAttribute("value");
				}
				configFileSettings = settings;
				return true;
			}
			catch (Exception e)
			{
				GeoStreamLog.LogException(e, "Could not load the GeoStream config file {0}", path);
				return false;
			}
		}

		static string GetSetting(string key)
		{
			string value;
			if (configFileSettings.TryGetValue(key, out value)) return value;
			return ConfigurationManager.AppSettings[key];
		}

		public static bool IsConfigKeyTrue(string key)
		{
			bool value;
			return bool.TryParse(GetSetting(key), out value) && value;
		}

		/// <summary>
		/// The setting as a whole number; 0 when it is missing or not a number.
		/// </summary>
		public static int GetIntSetting(string key)
		{
			int value;
			int.TryParse(GetSetting(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return value;
		}

		public static double GetDoubleSetting(string key, double defaultValue)
		{
			double value;
			return double.TryParse(GetSetting(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		static int GetIntSetting(string key, int defaultValue)
		{
			int value;
			return int.TryParse(GetSetting(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		static string GetDirectory(string key, string defaultName)
		{
			var directory = GetSetting(key);
			if (string.IsNullOrEmpty(directory)) directory = Path.Combine(RootDirectory, defaultName);
			return directory;
		}

		/// <summary>
		/// Reads "WorkIntensive=4;WaitIntensive=8" into pool type names and values.
		/// </summary>
		static Dictionary<string, int> GetValuesById(string key)
		{
			var result = new Dictionary<string, int>();
			var text = GetSetting(key);
			if (string.IsNullOrEmpty(text)) return result;
			foreach (var pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = pair.Split('=');
				int value;
				if (parts.Length == 2 && int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
					result[parts[0].Trim()] = value;
			}
			return result;
		}

		public static string BinDirectory
		{
			get { return HttpRuntime.BinDirectory ?? AppDomain.CurrentDomain.BaseDirectory; }
		}

		public static string LogsDirectory { get { return GetDirectory("LogsDirectory", "Logs"); } }
		public static string StatsDirectory { get { return GetDirectory("StatsDirectory", "Stats"); } }
		public static string TileCacheDirectory { get { return GetDirectory("TileCacheDirectory", "TileCache"); } }

		public static bool XyzStatsEnabled { get { return IsConfigKeyTrue("XyzStatsEnabled"); } }
		public static bool VectorTilesEnabled { get { return IsConfigKeyTrue("VectorTilesEnabled"); } }
		public static bool FacadeEnabled { get { return IsConfigKeyTrue("FacadeEnabled"); } }
		public static bool UseLegacyStyle { get { return IsConfigKeyTrue("UseLegacyStyle"); } }
		public static bool LogClientInfo { get { return IsConfigKeyTrue("LogClientInfo"); } }
		public static bool EnforceFontsInstalled { get { return IsConfigKeyTrue("EnforceFontsInstalled"); } }
		public static bool SkipTileCachePluginCheck { get { return IsConfigKeyTrue("SkipTileCachePluginCheck"); } }
		public static bool SkipStatisticsDataSourcePluginCheck { get { return IsConfigKeyTrue("SkipStatisticsDataSourcePluginCheck"); } }
		public static bool PreferXyzSatelliteLayerForStandardZooms { get { return IsConfigKeyTrue("PreferXyzSatelliteLayerForStandardZooms"); } }

		public static int PreferredBaseTileSize { get { return GetIntSetting("PreferredBaseTileSize", 256); } }
		public static int TrafficSuperTileMaxCacheSize { get { return GetIntSetting("TrafficSuperTileMaxCacheSize", 100); } }
		public static int MaxSupportedDataSetHashVersion { get { return GetIntSetting("MaxSupportedDataSetHashVersion", 2); } }

		public static TimeSpan MultiCallTimeLimit
		{
			get { return TimeSpan.FromSeconds(GetIntSetting("MultiCallTimeLimit", 30)); }
		}

		/// <summary>
		/// Set while the tile cache is first being seeded.
		/// </summary>
		public static bool IsInitialSeedingInProgress { get; set; }

		public static Dictionary<string, int> WorkerPoolActiveTasksById { get { return GetValuesById("WorkerPoolActiveTasks"); } }
		public static Dictionary<string, int> WorkerPoolMaxQueuesById { get { return GetValuesById("WorkerPoolMaxQueues"); } }
		public static Dictionary<string, int> WorkerPoolMaxQueueTimesById { get { return GetValuesById("WorkerPoolMaxQueueTimes"); } }
		public static Dictionary<string, int> WorkerPoolMaxBackgroundQueueTasksById { get { return GetValuesById("WorkerPoolMaxBackgroundQueueTasks"); } }
		public static Dictionary<string, int> WorkerPoolMaxSeedingQueueById { get { return GetValuesById("WorkerPoolMaxSeedingQueue"); } }
		public static Dictionary<string, int> WorkerPoolMaxActiveTasksToSeedById { get { return GetValuesById("WorkerPoolMaxActiveTasksToSeed"); } }

		/// <summary>
		/// Writes one line for a geocoding request to the geocoding log: its kind, time taken,
		/// query, location, countries and extra values.
		/// </summary>
		internal static void LogGeocodingResult(string type, TimeSpan processingTime, string query, LatLon location,
			Country[] countries, List<Pair<string, object>> extra)
		{
			var line = new StringBuilder();
			line.AppendFormat(CultureInfo.InvariantCulture, "{0}\t{1:F1}ms\t{2}\t{3}\t{4}", type, processingTime.TotalMilliseconds,
				query, location, countries == null ? string.Empty : string.Join(",", countries.Select(c => c.ToString()).ToArray()));
			if (extra != null)
			{
				foreach (var pair in extra) line.AppendFormat("\t{0}={1}", pair.first, pair.second);
			}
			GeocodingLogger.Info("{0}", line.ToString());
		}

		/// <summary>
		/// Loads the plugin assembly at path and hands the first public type in it that is a T,
		/// made with the given constructor arguments, to onLoaded; throws when that fails.
		/// </summary>
		internal static void LoadPlugin<T>(string path, Action<T> onLoaded, object[] args) where T : class
		{
			var assembly = Assembly.LoadFrom(path);
			var type = assembly.GetExportedTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
			if (type == null)
				throw new TypeLoadException(string.Format("{0} holds no {1}", path, typeof(T).Name));
			onLoaded((T)Activator.CreateInstance(type, args ?? new object[0]));
		}

		/// <summary>
		/// Like LoadPlugin, but a plugin that cannot be loaded is logged and left out.
		/// </summary>
		internal static bool TryLoadPlugin<T>(string path, ILogger logger, Action<T> onLoaded, object[] args) where T : class
		{
			try
			{
				LoadPlugin(path, onLoaded, args);
				return true;
			}
			catch (Exception e)
			{
				logger.LogException(e, "Could not load plugin {0}", path);
				return false;
			}
		}

		internal static bool TryLoadPlugin<T>(string path, Action<T> onLoaded, object[] args) where T : class
		{
			return TryLoadPlugin(path, GeoStreamLog, onLoaded, args);
		}

		internal static bool TryLoadPlugin<T>(string path, Action<T> onLoaded) where T : class
		{
			return TryLoadPlugin(path, GeoStreamLog, onLoaded, null);
		}
	}
}
