/*
 * Keeps a process-wide table of map styles keyed by name, plus a second table mapping each name to
 * its style id. Both tables are built by InitializeStyles when the class is first used, and can be
 * rebuilt later. Built-in presets go in first, then style files found on disk, and the id table is
 * derived from the finished style table. Every lookup and rebuild goes through one reader-writer
 * lock, so lookups wait while a rebuild swaps in new dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream;

namespace NativeInterop{
	internal class MapStyleCache {
		// ReSharper disable InconsistentNaming
		private const string cBlank = "BLANK_CAM_STYLE";
		private const string cBlank2 = "-";
		private const string cLegacy = "GB_LEGACY_STYLE";
		internal const string VectorStyleName = "vector";
		internal const string VectorSpeedStyleName = "vectorspeed";
		internal const string VectorTrafficStyleName = "vectortraffic";
		private const string cBasic = "tileserve";
		private const string cDefaultStyle = "DefaultStyle";
		// ReSharper restore InconsistentNaming

		private static readonly string[] styleExtensions;
		/// <summary>
		/// Searched in this order, and within each directory cam files come before ecm files; since
		/// the first file to claim a name wins, night.cam in bin\styles shadows night.ecm in
		/// CustomData.
		/// </summary>
		private static readonly string[] styleDirectories;
		private static Dictionary<string, MapStyle> styles;
		private static Dictionary<string, string> styleIds;
		/// <summary>
		/// Read from the DefaultStyle app setting and may be null or empty, in which case
		/// ResolveDefaultStyle skips it.
		/// </summary>
		private static readonly string defaultStyleName;
		private static readonly ReaderWriterLock styleLock;
		/// <summary>
		/// If a lock cannot be taken within one second, the acquire call throws and the guarded
		/// action is not run.
		/// </summary>
		private static readonly TimeSpan lockTimeout;

		static MapStyleCache() {
			styleExtensions = new[] {"cam", "ecm"};
			styleDirectories = new[] {
				Path.Combine(DataSetRegistry.RootDirectory, "bin\\styles"), Path.Combine(DataSetRegistry.RootDirectory, "CustomData"),
				Path.Combine(DataSetRegistry.TileCacheDirectory, "styles")
			};
			defaultStyleName = ConfigurationManager.AppSettings[cDefaultStyle];
			styleLock = new ReaderWriterLock();
			lockTimeout = TimeSpan.FromSeconds(1);
			InitializeStyles();
		}

		/// <summary>
		/// Returns a copy made under the read lock, so the caller can enumerate it without holding
		/// the lock and is unaffected by a later rebuild.
		/// </summary>
		public static Dictionary<string, string> CopyStyleIds() {
			Dictionary<string, string> snapshot = null;
			ReadLocked(
				() => snapshot = new Dictionary<string, string>(styleIds));
			return snapshot;
		}

		/// <summary>
		/// A null or empty name gets the resolved default, but any other unknown name gives null
		/// rather than the default.
		/// </summary>
		public static MapStyle GetStyleOrDefault(string styleName) {
			return string.IsNullOrEmpty(styleName) ? GetDefaultStyle() : LookupStyle(styleName);
		}

		public static MapStyle LookupStyle(string styleName) {
			MapStyle result = null;
			ReadLocked(
				() => styles.TryGetValue(styleName, out result));
			return result;
		}

		public static MapStyle GetDefaultStyle() {
			MapStyle result = null;
			ReadLocked(
				() => result = ResolveDefaultStyle());
			return result;
		}

		/// <summary>
		/// Falls back in order: the configured default name, then the tileserve style, then the
		/// legacy or built-in default preset depending on GeoStreamSettings. Callers must already
		/// hold the lock, since this reads the styles dictionary directly.
		/// </summary>
		private static MapStyle ResolveDefaultStyle() {
			MapStyle result = null;
			if(!string.IsNullOrEmpty(defaultStyleName) && styles.TryGetValue(defaultStyleName, out result)
			    || styles.TryGetValue(cBasic, out result))
				return result;

			return GeoStreamSettings.UseLegacyStyle ? MapStyle.LegacyStyle : MapStyle.DefaultStyle;
		}

		/// <summary>
		/// Style files are added after the built-in presets, so a file whose name matches a preset
		/// name or an earlier file is skipped.
		/// </summary>
		public static void InitializeStyles() {
			WriteLocked(
				() => {
					// Filled entirely under the write lock, so no reader ever sees a half-built
					// table.
					styles = new Dictionary<string, MapStyle>();

					// The empty key maps to the default preset, which also means a file named just
					// ".cam" yields an empty name and is skipped.
					styles.Add(string.Empty, MapStyle.DefaultStyle);
					styles.Add(cBlank, MapStyle.TransparentStyle);
					styles.Add(cBlank2, MapStyle.TransparentStyle);
					styles.Add(cLegacy, MapStyle.LegacyStyle);
					styles.Add(VectorStyleName, MapStyle.VectorStyle);
					styles.Add(VectorSpeedStyleName, MapStyle.SpeedLimitStyle);
					styles.Add(VectorTrafficStyleName, MapStyle.TrafficStyle);
					LoadStyleFiles();

					// Must run after LoadStyleFiles so file styles get ids too; the two names that
					// share TransparentStyle map to the same id.
					BuildStyleIdMap();
				});
		}

		private static void LoadStyleFiles() {
			var files = FindStyleFiles();

			foreach(var file in files) {
				// Files for which Create returns null are ignored.
				var style = MapStyle.Create(file.FullName);
				if(style != null) {
					// The name stops at the first dot, e.g. "night.v2.cam" gives "night"; a
					// file whose name is already taken, by a preset or an earlier file, is
					// skipped.
					string name = file.Name.Substring(0, file.Name.IndexOf('.'));
					if(!styles.ContainsKey(name))
						styles.Add(name, style);
				}
			}
		}

		private static List<FileInfo> FindStyleFiles() {
			var files = new List<FileInfo>();
			foreach(var directory in styleDirectories) {
				var directoryInfo = new DirectoryInfo(directory);
				if(directoryInfo.Exists) {
					foreach(var extension in styleExtensions)
						files.AddRange(directoryInfo.GetFiles(string.Format("*.{0}", extension)));
				}
			}
			return files;
		}

		private static void BuildStyleIdMap() {
			styleIds = new Dictionary<string, string>();
			foreach(var entry in styles)
				styleIds.Add(entry.Key, entry.Value.Id);
		}

		private static void ReadLocked(Action action) {
			styleLock.AcquireReaderLock(lockTimeout);
			try {
				action();
			}
			finally {
				styleLock.ReleaseReaderLock();
			}
		}

		private static void WriteLocked(Action action) {
			styleLock.AcquireWriterLock(lockTimeout);
			try {
				action();
			}
			finally {
				styleLock.ReleaseWriterLock();
			}
		}
	}
}
