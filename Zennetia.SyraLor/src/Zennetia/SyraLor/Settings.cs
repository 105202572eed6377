using System;
using System.IO;
using System.Text;
using System.Web;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Reflection;
using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Internationalization;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using System.Globalization;
using System.Web.Configuration;
using NativeInterop;
using Zennetia.SyraLor.Repositories;
using System.ComponentModel;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Allows you to access various settings that are not specific to a certain context,
    /// including exception handling.
    /// </summary>
	public abstract class Settings
	{
		private static bool watermarksEnabled = true;
		private static bool? isRelease;
		private static bool? isDebug;

		/// <summary>
		/// Your support contact info.
		/// </summary>
		public static ContactInfo ContactInfo;

		static Settings()
		{
			// The revision tag is stored as Base64 of its UTF-8 bytes, so readers receive the
			// encoded form.
			revisionTag = Convert.ToBase64String(Encoding.UTF8.GetBytes(revisionTag));
			ContactInfo = new ContactInfo();
            ContactInfo.Company = "Example Mapping Co.";
            ContactInfo.Email = "support@mapping.example";
            ContactInfo.Phone = "555-0100";
            ContactInfo.Url = "http://support.mapping.example";
		}

		/// <summary>
		/// This exception is set if a common error occurs while initializing SyraLor.NET, such as incorrect versions,
		/// incorrect architecture, failure to handle disk corruptions, etc.
		/// </summary>
		public static System.Exception LoadError;

		/// <summary>
		/// Represents the revision of the file that can be used for support issues.
		/// </summary>
		internal static string revisionTag = "$Revision$";

		/// <summary>
		/// Converts an UInt32 into a string. Used for converting API results into dotted versions.
		/// </summary>
		/// <param name="version">Uint32.</param>
		internal static string FormatVersion(uint version)
		{
			// This unpacks the layout built by GbInit.GetManagedVersion; 0x04090600 formats as
			// 4.9.6.0.
			uint major = version >> 24;
			uint minor = (version & 0x00FF0000) >> 16;
			uint build = (version & 0x0000FF00) >> 8;
			uint revision = version & 0x000000FF;

			return string.Format("{0}.{1}.{2}.{3}", major, minor, build, revision);
		}

		/// <summary>
		/// Gets the current version of SyraLor.NET in the form a.b.c.d.
		/// </summary>
		public static string Version
		{
			get
			{
				return FormatVersion(GbInit.GetManagedVersion());
			}
		}

		/// <summary>
		/// Returns the current number of threads that are in a wait state waiting for i/o to occur
		/// on SyraLor.
		/// </summary>
		public static int GlobalNumOfWaitingThreads
		{
			get
			{
				return NativeMethods2.GetGlobalWaitingThreadsCount();
			}
		}

		/// <summary>
		/// Will do any Settings cleanup
		/// </summary>
		public static void CleanUp()
		{
			NativeMethods2.Shutdown();
		}

		/// <summary>
		/// Returns which build of the assembly is in use.
		/// </summary>
		public static BuildPlatform Platform
		{
			get
			{
				return BuildPlatform.Windows;
			}
		}

		/// <summary>
		/// Determines whether the current build is a Beta or production build.
		/// </summary>
		/// <remarks>
		/// Uses the Revision part of the assembly version to determine whether we're in a beta or release build.
		/// </remarks>
		public static bool IsBeta
		{
			get
			{
				// Beta is judged from the calling assembly's version, not this one, with a
				// revision of 99 or more counting as beta.
				return (Assembly.GetCallingAssembly().GetName().Version.Revision >= 99);
			}
		}

		/// <summary>
		/// Indicates whether watermarks will be enabled, disabled or don't matter.
		/// </summary>
		[Unobfuscated]
		internal static bool WatermarksEnabled
		{
			get { return watermarksEnabled; }
			set { watermarksEnabled = value; }
		}

		/// <summary>
		/// Just a porcelain interface to see whether we're a .Net release version.
		/// </summary>
		[Unobfuscated]
		internal static bool IsRelease
		{
			get
			{
				// The result is cached on first call, so it reflects whichever assembly made that
				// first call.
				if (isRelease == null)
				{
					var callingAssembly = Assembly.GetCallingAssembly();
					object[] o = callingAssembly.GetCustomAttributes(typeof(Internal.ReleaseVersionAttribute), false);
					isRelease = o.Length > 0;
				}
				return isRelease.Value;
			}
		}

		/// <summary>
		/// Indicates that no non-public static property name contains "isobfuscated".
		/// </summary>
		internal static bool PropertyNamesClean
		{
			get
			{
				// The result is computed once by reflection over Settings' own non-public static
				// properties and then cached.
				if (!isDebug.HasValue)
				{
					PropertyInfo[] testProperties = typeof(Settings).GetProperties(BindingFlags.Static | BindingFlags.NonPublic);
					isDebug = !ArrayUtils.Any<PropertyInfo>(testProperties, obj => obj.Name.ToLower().IndexOf("isobfuscated") != -1);
				}

				return isDebug.Value;
			}
		}

		/// <summary>
		/// Entry point stub; returns 0.
		/// </summary>
		/// <param name="args"></param>
		[Unobfuscated]
		internal static int Main(string[] args)
		{
			return 0;
		}

		/// <summary>
		/// Gets a path where all files and directories are saved
		/// </summary>
		public static string SyraLorPath(string path)
		{
			string basePath = null; ;
			// Perhaps the user has installed a custom path into the registry?
			basePath = ReadRegistryPath(Registry.CurrentUser);
			// The current user's registry entry is preferred over the machine-wide one.
			if (basePath == null)
				basePath = ReadRegistryPath(Registry.LocalMachine);

			// Could we find the registry path?
			if (basePath != null)
				return Path.Combine(basePath, path);

			// Use the path of the assembly instead.
			var directory = Path.GetDirectoryName(new Uri(typeof(Settings).Assembly.CodeBase).LocalPath);

			// With no registry entry, paths resolve beside this assembly's file.
			return Path.Combine(directory, path);
		}

		internal static string ReadRegistryPath(RegistryKey root)
		{
			string path = null;
			RegistryKey getctxKey = null;

			// Failure to open the key, for example from missing permissions, is treated as no
			// entry.
			try { getctxKey = root.OpenSubKey(@"SOFTWARE\Zennetia\SyraLor"); }
			catch { }

			if (getctxKey != null)
			{
				path = getctxKey.GetValue("path") as string;
				getctxKey.Close();
			}
			return path;
		}

		/// <summary>
		/// Gets the langs path in use during execution.
		/// </summary>
		[Unobfuscated]
		internal static string GetLangsPath()
		{
			// A configured folder is used only if it exists; otherwise the default under
			// SyraLorPath is used.
			string langs = WebConfigurationManager.AppSettings["LangsFolder"];
			if (langs != null && Directory.Exists(langs))
				return langs;
			return SyraLorPath("langs");
		}

		internal static string GetTurnIconsPath()
		{
			string tp = WebConfigurationManager.AppSettings["TurnIconsFolder"];
			if (tp != null && Directory.Exists(tp))
				return tp;
			return SyraLorPath("TurnIcons");
		}

		/// <summary>
		/// Gets the address formats path in use during execution.
		/// </summary>
		public static string GetAddressFormatsPath()
		{
			string formats = WebConfigurationManager.AppSettings["AddressFormats"];
			if (formats != null && Directory.Exists(formats))
				return formats;
			return SyraLorPath("AddressFormats");
		}

		/// <summary>
		/// Gets the contents of en_US.
		/// </summary>
		/// <returns></returns>
		static string GetEnUSContents()
		{
			var bundle = (string)new ComponentResourceManager(typeof(LocalizedStrings)).GetObject("en_US", CultureInfo.InvariantCulture);
			return bundle;
		}

		/// <summary>
		/// Gets a list of cultures available from server.
		/// </summary>
		public static GBCulture[] GetAvailableCultures()
		{
			// Local repositories list cultures from disk; any other repository is cast to
			// GeoStreamRepository and asked over the server.
			if (Repository.CurrentThreadRepository is LocalRepository)
				return LocalGetAvailableCultures();

			return ServerGetAvailableCultures();
		}

		static GBCulture[] ServerGetAvailableCultures()
		{
			var rep = (GeoStreamRepository)Repository.CurrentThreadRepository;

			var result = (object[])rep.Invoke("Settings.ashx", "GetCultures");
			var coll = new GBCulture[result.Length];
			// The server returns object[]; Array.Copy casts each element and throws if one is not
			// a GBCulture.
			Array.Copy(result, coll, result.Length);

			return coll;
		}

		static GBCulture[] LocalGetAvailableCultures()
		{
			var cultures = DirectoryMessagesBundle.GetAvailableCultures(GetLangsPath(), "lang.xml");
			var ret = new List<GBCulture>();
			// The current bundle's culture is listed first and skipped in the loop so it appears
			// only once.
			if (MessagesBundle != null)
				ret.Add(new GBCulture(MessagesBundle.CultureID, MessagesBundle.CultureDescription));

			foreach (var kvp in cultures)
			{
				if (MessagesBundle == null || kvp.Key != MessagesBundle.CultureID)
					ret.Add(new GBCulture(kvp.Key, kvp.Value));
			}

			return ret.ToArray();
		}

		static Boolean buffReadsDisabled;
		/// <summary>
		/// Allows the user to disable buffered reads.
		/// </summary>
		/// <remarks>
		/// Some filesystems won't work properly with the Windows native buffered read (it can
		/// provide corrupt reads to our native typecasts.)
		/// <b>In these scenarios Set to True.</b>
		/// </remarks>
		public static Boolean BufferedReadsDisabled
		{
			get { return buffReadsDisabled; }
			set
			{
				// The native flag is set before the managed value, so if the native call throws
				// the property keeps its old value.
				NativeMethods2.SetBufferedReadsDisabled(value);
				buffReadsDisabled = value;
			}
		}

		/// <summary>
		/// Holds the current messages bundle containing translations
		/// </summary>
		public static volatile MessagesBundle MessagesBundle = new StringMessagesBundle(GetEnUSContents());
		/// <summary>
		/// Holds the current unit system.
		/// </summary>
		public static volatile UnitSystem Units = UnitSystem.ImperialYards;
		/// <summary>
		/// Whether to use legacy style by default, instead of the default of false.
		/// </summary>
		public static volatile bool UseLegacyStyle = false;

		internal static string[] GetRendererFiles()
		{
			var rendsPath = System.IO.Path.Combine(DataSetRegistry.RootDirectory, "renderers");
			string[] names;

			if (Directory.Exists(rendsPath))
				names = Directory.GetFiles(rendsPath, "*.aspx");
			else
				names = new string[0];

			// Only file names are kept, with a relative renderers/ prefix; a missing folder gives
			// an empty array.
			names = Array.ConvertAll(names, f => "renderers/" + System.IO.Path.GetFileName(f));

			return names;
		}

		/// <summary>
		/// Allows user to set the amound of decompressed data in bytes to be stored in memory.
		/// This should only be set once during programit execution and caching several large files
		/// consumes memory rapidly.
		/// </summary>
		/// <param name="size">Size in bytes.</param>
		[Unobfuscated]
		public static void SetDecompressionCacheSize(uint size)
		{
			NativeMethods2.GBFSSetDecompressionCacheSize(size);
		}

		/// <summary>
		/// Allows user to collect profiling information to aid in debugging Gbfs issues.
		/// </summary>
		[Unobfuscated]
		internal static void EnableGbfsProfiling()
		{
			NativeMethods2.GBFSEnableProfiling();
		}
	}
}
