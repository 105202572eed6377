using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.IO;
using System.Xml;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
	internal class AppSettingsHelper
	{		
		#region ExternalDllImports
		[DllImport("kernel32.dll", EntryPoint = "LoadLibraryExW", SetLastError = true)]
		static extern IntPtr LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)] string fileName, IntPtr hFile, uint flags);

		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
		static extern int FreeLibrary(IntPtr handle);
		#endregion

		private AppSettingsHelper()
		{
		}

		/// <summary>
		/// Tri-state flags: -1 means not yet determined, 0 means no and 1 means yes. They are set
		/// once and then read without locking.
		/// </summary>
		static int isapiState = -1;
		static int webContextState = -1;

		/// <summary>
		/// True once a web request context has been seen; stays true afterwards.
		/// </summary>
		public static bool IsWebContext
		{
			get
			{
				// The flag is only ever raised and never reset to 0. Once a request context has
				// been seen, later calls from threads without a context still report true.
				if (webContextState == -1 && HttpContext.Current != null)
					webContextState = 1;
				return webContextState == 1;
			}
		}
		public static bool IsAspNetHosted
		{
			get
			{
				// The cheaper cached checks run first. The live HttpContext test at the end still
				// returns false on a thread that has no current request.
				if (!IsIsapiLoaded)
					return false;

				if (!IsWebContext)
					return false;

				return HttpContext.Current != null;
			}
		}

		public static bool IsIsapiLoaded
		{
			get
			{
				// Detection runs only while the state is still unknown. DetectIsapi writes 0
				// before doing anything else, so a failed probe is not retried.
				if (isapiState == -1)
					DetectIsapi();

				return isapiState == 1;
			}
		}

		internal static void DetectIsapi()
		{
			// The lock serializes probing, but the state is also read outside it. Two threads can
			// both see -1 and probe one after the other, which gives the same result.
			lock (typeof(AppSettingsHelper))
			{
				// The state is set to 0 before probing so that any exception swallowed below
				// leaves a definite "not loaded" answer.
				isapiState = 0;

				try
				{
					// this may throw
					try
					{
						// HttpContext.Current may throw when System.Web cannot be used in this
						// process. Such a failure is ignored and detection falls through to the
						// file probe.
						if (HttpContext.Current != null)
						{
							isapiState = 1;
							return;
						}
					}
					catch { }

					// dynamically check for aspnet_isapi without requiring a reference to it
					string path = RuntimeEnvironment.GetRuntimeDirectory() + @"aspnet_isapi.dll";

					// The runtime directory path ends with a separator, so plain concatenation
					// forms a valid file path.
					if (File.Exists(path))
					{
						// LOAD_LIBRARY_AS_DATAFILE = 00000002;
						IntPtr handle = LoadLibraryEx(path, IntPtr.Zero, 2);
						if (handle == IntPtr.Zero)
						{
							handle = LoadLibraryEx(path, IntPtr.Zero, 2);
						}
						// The probe counts as successful only if the module both loads and is
						// released again. A handle that FreeLibrary rejects leaves the state at 0.
						if (handle != IntPtr.Zero && FreeLibrary(handle) != 0)
							isapiState = 1;
					}
				}
				catch { }
			}
		}

		public static string ApplicationConfigDirectory
		{
			get
			{
				// Under ASP.NET the configuration file is web.config. Its folder is returned,
				// which may be a subfolder of the application base. Elsewhere the application base
				// directory is used.
				if (IsAspNetHosted)
					return Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
				else
					return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			}
		}

		/// <summary>
		///	Reads all values of a setting. The values are taken from two places, in this order:
		///	1 - The configuration section named <paramref name="section"/>, or, if it is <code>null</code> or empty,
		///	    the section named after the calling assembly. If this is a <c>NameValueCollection</c> all values of
		///	    <paramref name="key"/> are used, if it is a <c>Hashtable</c> the entry for <paramref name="key"/> is used.
		///	2 - The <c>appSettings</c> section, using the key built by <see cref="QualifySettingKey"/>
		///	    (<c>section.key</c> with '/' replaced by '.', or <c>AssemblyName.key</c>).
		///	
		///	<example title="Configuration settings">
		///	<code title="web.config or app.config">
		///	<![CDATA[
		///	<?xml version="1.0" encoding="utf-8" ?>
		///	<configuration>
		///		<appSettings>
		///			<add key="MyAssembly.connstring" value="..." />
		///			<add key="MyAssembly.timestampDebug" value="true" />
		///		</appSettings>
		///	</configuration>
		///	]]>
		///	</code>
		///	</example>
		/// </summary>
		/// <param name="key">Setting key, or <code>null</code>.</param>
		/// <param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>List of values for the given setting, or <code>null</code> if none was found.</returns>
		public static string[] GetStringValues(string key, string section)
		{
			// The section name falls back to the calling assembly's simple name when none is
			// given. Both sources are read before either is checked, so a missing section and a
			// missing appSettings key are both normal outcomes.
			object sectionObject = ConfigurationManager.GetSection(string.IsNullOrEmpty(section) ? Assembly.GetCallingAssembly().GetName().Name : section);
			string[] appSettingsValues = ConfigurationManager.AppSettings.GetValues(QualifySettingKey(key, section));
			string[] sectionValues = null;

			// A section that resolves to neither a NameValueCollection nor a Hashtable adds no
			// values. It is not treated as an error.
			if (sectionObject != null)
			{
				// appSettings section is a NameValueCollection
				// all others are Hashtables with a 'key'
				if (sectionObject is NameValueCollection)
					sectionValues = ((NameValueCollection)sectionObject).GetValues(key);
				else if (sectionObject is Hashtable && ((Hashtable)sectionObject)[key] != null)
					sectionValues = new string[] { ((Hashtable)sectionObject)[key] as string };
			}

			// Null is returned only when neither source has the key. A single source's array is
			// returned as is, without copying.
			if (appSettingsValues == null)
				return sectionValues;
			if (sectionValues == null)
				return appSettingsValues;

			// Section values come first and appSettings values follow. For example, 2 section
			// values and 1 appSettings value give an array of length 3, with the appSettings value
			// at index 2. Every single-value reader takes index 0, so the section wins when both
			// define the key.
			string[] r = new string[sectionValues.Length + appSettingsValues.Length];

			int i = 0;
			foreach (string s in sectionValues)
				r[i++] = s;

			foreach (string s in appSettingsValues)
				r[i++] = s;

			return r;
		}

		public static string[] GetStringValues(string key)
		{
			return GetStringValues(key, null);
		}

		/// <summary>
		///	Read a setting. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns></returns>
		public static int[] GetInt32Values(string key, string section)
		{
			object sectionObject = ConfigurationManager.GetSection(string.IsNullOrEmpty(section) ? Assembly.GetCallingAssembly().GetName().Name : section);
			string[] appSettingsValues = ConfigurationManager.AppSettings.GetValues(QualifySettingKey(key, section));
			string[] sectionValues = null;

			if (sectionObject != null)
			{
				// appSettings section is a NameValueCollection
				// all others are Hashtables with a 'key'
				if (sectionObject is NameValueCollection)
					sectionValues = ((NameValueCollection)sectionObject).GetValues(key);
				else if (sectionObject is Hashtable && ((Hashtable)sectionObject)[key] != null)
					sectionValues = new string[] { ((Hashtable)sectionObject)[key] as string };
			}

			// This mirrors GetStringValues but converts each string. It returns null only when
			// both sources lack the key.
			if (appSettingsValues == null && sectionValues == null)
				return null;

			// Each null source counts as zero length. For example, no section values and 2
			// appSettings values give an int[2].
			int[] r = new int[(sectionValues == null ? 0 : sectionValues.Length) + (appSettingsValues == null ? 0 : appSettingsValues.Length)];

			int i = 0;
			if (sectionValues != null)
				foreach (string s in sectionValues)
					r[i++] = XmlConvert.ToInt32(s);

			if (appSettingsValues != null)
				foreach (string s in appSettingsValues)
					r[i++] = XmlConvert.ToInt32(s);

			return r;
		}

		/// <summary>
		///	Read a setting. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		/// <returns></returns>
		public static int[] GetInt32Values(string key)
		{
			return GetInt32Values(key, null);
		}

		/// <summary>
		///	Read a setting. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns></returns>
		public static bool[] GetBooleanValues(string key, string section)
		{
			object sectionObject = ConfigurationManager.GetSection(string.IsNullOrEmpty(section) ? Assembly.GetCallingAssembly().GetName().Name : section);
			string[] appSettingsValues = ConfigurationManager.AppSettings.GetValues(QualifySettingKey(key, section));
			string[] sectionValues = null;

			if (sectionObject != null)
			{
				// appSettings section is a NameValueCollection
				// all others are Hashtables with a 'key'
				if (sectionObject is NameValueCollection)
					sectionValues = ((NameValueCollection)sectionObject).GetValues(key);
				else if (sectionObject is Hashtable && ((Hashtable)sectionObject)[key] != null)
					sectionValues = new string[] { ((Hashtable)sectionObject)[key] as string };
			}

			if (appSettingsValues == null && sectionValues == null)
				return null;

			bool[] r = new bool[(sectionValues == null ? 0 : sectionValues.Length) + (appSettingsValues == null ? 0 : appSettingsValues.Length)];

			int i = 0;
			if (sectionValues != null)
				foreach (string s in sectionValues)
					r[i++] = XmlConvert.ToBoolean(s);

			if (appSettingsValues != null)
				foreach (string s in appSettingsValues)
					r[i++] = XmlConvert.ToBoolean(s);

			return r;
		}

		/// <summary>
		///	Read a setting. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		/// <returns></returns>
		public static bool[] GetBooleanValues(string key)
		{
			return GetBooleanValues(key, null);
		}

		/// <summary>
		///	Read a setting. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns></returns>
		public static decimal[] GetDecimalValues(string key, string section)
		{
			object sectionObject = ConfigurationManager.GetSection(string.IsNullOrEmpty(section) ? Assembly.GetCallingAssembly().GetName().Name : section);
			string[] appSettingsValues = ConfigurationManager.AppSettings.GetValues(QualifySettingKey(key, section));
			string[] sectionValues = null;

			if (sectionObject != null)
			{
				// appSettings section is a NameValueCollection
				// all others are Hashtables with a 'key'
				if (sectionObject is NameValueCollection)
					sectionValues = ((NameValueCollection)sectionObject).GetValues(key);
				else if (sectionObject is Hashtable && ((Hashtable)sectionObject)[key] != null)
					sectionValues = new string[] { ((Hashtable)sectionObject)[key] as string };
			}

			if (appSettingsValues == null && sectionValues == null)
				return null;

			decimal[] r = new decimal[(sectionValues == null ? 0 : sectionValues.Length) + (appSettingsValues == null ? 0 : appSettingsValues.Length)];

			int i = 0;
			if (sectionValues != null)
				foreach (string s in sectionValues)
					r[i++] = XmlConvert.ToDecimal(s);

			if (appSettingsValues != null)
				foreach (string s in appSettingsValues)
					r[i++] = XmlConvert.ToDecimal(s);

			return r;
		}

		/// <summary>
		///	Read a setting. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		/// <returns></returns>
		public static decimal[] GetDecimalValues(string key)
		{
			return GetDecimalValues(key, null);
		}

		/// <summary>
		///	Read a setting or use the given default. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		///	<param name="defaultValue">The default value to return if the setting is not found</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns></returns>
		public static string GetValue(string key, string defaultValue, string section)
		{
			// Only the first value is used, and a section value takes priority over appSettings. A
			// missing key returns the default, but a present value that cannot be parsed still
			// throws in the typed overloads.
			string[] settings = GetStringValues(key, section);
			if (settings == null)
				return defaultValue;
			else
				return settings[0];
		}

		public static string GetValue(string key, string defaultValue)
		{
			return GetValue(key, defaultValue, null);
		}

		/// <summary>
		///	Read a setting or use the given default. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		///	<param name="defaultValue">The default value to return if the setting is not found</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns></returns>
		public static int GetValue(string key, int defaultValue, string section)
		{
			string[] settings = GetStringValues(key, section);
			if (settings == null)
				return defaultValue;
			else
				return XmlConvert.ToInt32(settings[0]);
		}

		public static int GetValue(string key, int defaultValue)
		{
			return GetValue(key, defaultValue, null);
		}

		/// <summary>
		///	Read a setting or use the given default. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		///	<param name="defaultValue">The default value to return if the setting is not found</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns></returns>
		public static bool GetValue(string key, bool defaultValue, string section)
		{
			string[] settings = GetStringValues(key, section);
			if (settings == null)
				return defaultValue;
			else
				return XmlConvert.ToBoolean(settings[0]);
		}

		public static bool GetValue(string key, bool defaultValue)
		{
			return GetValue(key, defaultValue, null);
		}


		/// <summary>
		///	Read a setting or use the given default. For complete documentation of how this function
		///	reads these settings see <see cref="GetStringValues(string, string)"/>
		/// </summary>
		///	<param name="key">The name of the setting to get</param>
		///	<param name="defaultValue">The default value to return if the setting is not found</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns></returns>
		public static decimal GetValue(string key, decimal defaultValue, string section)
		{
			string[] settings = GetStringValues(key, section);
			if (settings == null)
				return defaultValue;
			else
				return XmlConvert.ToDecimal(settings[0]);
		}

		public static decimal GetValue(string key, decimal defaultValue)
		{
			return GetValue(key, defaultValue, null);
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If this returns null, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>List of values for the given setting.</returns>
		public static string[] GetRequiredStringValues(string key, string section)
		{
			string[] settings = GetStringValues(key, section);
			// A missing setting is reported as a licensing exception, not a configuration error.
			// Its message shows the section as passed in, which may be empty when the assembly
			// name was used instead.
			if (settings == null)
				SyraLorLicense.RaiseAndThrow(new InvalidLicenseException(string.Format("Could not find setting '{0}' in <appSettings> or custom configuration section '{1}'", key, section)));
			return settings;                    
		}

		public static string[] GetRequiredStringValues(string key)
		{
			return GetRequiredStringValues(key, null);
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If this returns null, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>List of values for the given setting.</returns>
		public static int[] GetRequiredInt32Values(string key, string section)
		{
			int[] settings = GetInt32Values(key, section);
			if (settings == null)
				SyraLorLicense.RaiseAndThrow(new InvalidLicenseException(string.Format("Could not find setting '{0}' in <appSettings> or custom configuration section '{1}'", key, section)));
			return settings;
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If this returns null, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		/// <returns>List of values for the given setting.</returns>
		public static int[] GetRequiredInt32Values(string key)
		{
			return GetRequiredInt32Values(key, null);
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If this returns null, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>List of values for the given setting.</returns>
		public static bool[] GetRequiredBooleanValues(string key, string section)
		{
			bool[] settings = GetBooleanValues(key, section);
			if (settings == null)
				SyraLorLicense.RaiseAndThrow(new InvalidLicenseException(string.Format("Could not find setting '{0}' in <appSettings> or custom configuration section '{1}'", key, section)));
			return settings;
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If this returns null, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		/// <returns>List of values for the given setting.</returns>
		public static bool[] GetRequiredBooleanValues(string key)
		{
			return GetRequiredBooleanValues(key, null);
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If this returns null, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>List of values for the given setting.</returns>
		public static decimal[] GetRequiredDecimalValues(string key, string section)
		{
			decimal[] settings = GetDecimalValues(key, section);
			if (settings == null)
				SyraLorLicense.RaiseAndThrow(new InvalidLicenseException(string.Format("Could not find setting '{0}' in <appSettings> or custom configuration section '{1}'", key, section)));
			return settings;
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If this returns null, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		/// <returns>List of values for the given setting.</returns>
		public static decimal[] GetRequiredDecimalValues(string key)
		{
			return GetRequiredDecimalValues(key, null);
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If the setting is missing, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>First value of the given setting.</returns>
		public static string GetRequiredValue(string key, string section)
		{
			// An empty array cannot reach index 0 here, because GetValues returns null rather than
			// an empty array for an absent key.
			string[] settings = GetRequiredStringValues(key, section);
			return settings[0];
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If the setting is missing, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		/// <returns>First value of the given setting.</returns>
		public static string GetRequiredValue(string key)
		{
			return GetRequiredValue(key, null);
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If the setting is missing, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>First value of the given setting.</returns>
		public static int GetRequiredValue3(string key, string section)
		{
			int[] settings = GetRequiredInt32Values(key, section);
			return settings[0];
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If the setting is missing, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		/// <returns>First value of the given setting.</returns>
		public static int GetRequiredValue3(string key)
		{
			return GetRequiredValue3(key, null);
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If the setting is missing, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>First value of the given setting.</returns>
		public static bool GetRequiredValue2(string key, string section)
		{
			bool[] settings = GetRequiredBooleanValues(key, section);
			return settings[0];
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If the setting is missing, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		/// <returns>First value of the given setting.</returns>
		public static bool GetRequiredValue2(string key)
		{
			return GetRequiredValue2(key, null);
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If the setting is missing, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		///	<param name="section">Optional section name, or <code>null</code>.</param>
		/// <returns>First value of the given setting.</returns>
		public static decimal GetRequiredValue4(string key, string section)
		{
			decimal[] settings = GetRequiredDecimalValues(key, section);
			return settings[0];
		}

		/// <summary>
		///	See <see cref="GetStringValues(string, string)"/> for details and examples.
		///	If the setting is missing, it raises an unrecoverable exception.
		/// </summary>
		///	<param name="key">Setting key, or <code>null</code>.</param>
		/// <returns>First value of the given setting.</returns>
		public static decimal GetRequiredValue4(string key)
		{
			return GetRequiredValue4(key, null);
		}

		public static string QualifySettingKey(string key, string section)
		{
			// The key is prefixed with the calling assembly's simple name or with the section
			// name. Slashes in a section name become dots. For example, section "a/b" and key "c"
			// give "a.b.c", and no section with key "c" in assembly MyAssembly gives
			// "MyAssembly.c".
			if (string.IsNullOrEmpty(section))
				return string.Format("{0}.{1}", Assembly.GetCallingAssembly().GetName().Name, key);
			else
				return string.Format("{0}.{1}", section.Replace('/', '.'), key);
		}
	}
}
