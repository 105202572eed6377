using System;
using System.IO;
using System.Reflection;
using Zennetia.SyraLor.Diagnostics;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Performs internal Initialization of SyraLor.NET. This includes versioning checks
	/// and native initialization. This class <b>should only ever be opened once</b>.
	/// </summary>
	[Unobfuscated]
	abstract class GbInit
	{
		/// <summary>
		/// The path to our native library.
		/// </summary>
		internal static string nativePath;

		/// <summary>
		/// Performs native initialization, versioning checks and path setup.
		/// </summary>
		[Unobfuscated]
		unsafe public static void Initialize()
		{
			// Types carrying the marker attribute get their native methods bound before any native
			// call below is made.
			foreach (Type t in SafeGetAssemblyTypes())
			{
				if( t != null && t.GetCustomAttributes(typeof( BindNativeMethodsAttribute), true).Length > 0)
					NativeLibraryAttribute.BindNativeMethods(t);
			}

			try
			{
				NativeMethods2.RethrowStartupError();
			}
			catch (Exception ex)
			{
				// Failures in engine start-up are logged and then rethrown unchanged.
				Log.LogException(ex, "A fatal exception occurred during SyraLor initialization.");
				throw;
			}

			// A version mismatch does not throw; it is only recorded in Settings.LoadError.
			CheckVersion();
			GBMarshalHelper.InitStackExtractor();

			DebugLog.SetLogSetFromRegistry();
			PostcodeLookup.RegisterCallback();

			// CodeBase is a URI, so it is converted to a local path before the directory is taken.
			var settingsLocation = typeof(Settings).Assembly.CodeBase; ;
			if (!String.IsNullOrEmpty(settingsLocation))
			{
				NativeMethods2.SetDataDirectory(Path.GetDirectoryName(new Uri(settingsLocation).LocalPath));
			}
		}

		/// <summary>
		/// When some types fail to load, the types that did load are used; failed entries come back
		/// null, hence the null check in the loop.
		/// </summary>
		static Type[] SafeGetAssemblyTypes()
		{
			try
			{
				return Assembly.GetExecutingAssembly().GetTypes();

			}
			catch (ReflectionTypeLoadException ex)
			{
				return ex.Types;
				
			}
		}

		/// <summary>
		/// Compares the managed and native versions, recording a mismatch in <see cref="Settings.LoadError"/>,
		/// and runs sanity checks on Unix.
		/// </summary>
		public static void CheckVersion()
		{
			var managedName = GetManagedName();
			var managedVersion = GetManagedVersion();

			var nativeVersion = NativeMethods2.GetGlobalVersion();

			if (managedVersion != nativeVersion)
			{
				Settings.LoadError = new VersionMismatchException(managedName, nativePath, managedVersion, nativeVersion);
			}

			if (PlatformInfo.IsUnix)
				PerformUnixSanityCheck();
		}

		/// <summary>
		/// A few quick sanity checks to make sure we're setup correctly on Unix
		/// machines (Mono is particularly lenient with certain settings such as struct packing)
		/// </summary>
		static void PerformUnixSanityCheck()
		{
			TryDynamicCodeGeneration();
			CheckStructUnpacking();
		}

		unsafe struct StructLayoutProbeA
		{
			public int Marker;
			public StructLayoutInnerA inner;

			public struct StructLayoutInnerA
			{
				public int Value1;
				public int Value2;
			}
		}

		unsafe struct StructLayoutProbeB
		{
			public int Marker;
			public StructLayoutInnerB inner;

			public struct StructLayoutInnerB
			{
				public int Value1;
				public int Value2;
				public int Value3;
			}
		}

		/// <summary>
		/// Makes sure user can use the CodeDom for dynamic code at runtime.
		/// </summary>
		private static void TryDynamicCodeGeneration()
		{
			try
			{
				using (CodeDomProvider cdp = new CSharpCodeProvider())
				{
					// Compiling an empty class in memory shows whether a C# compiler can be run on
					// this platform.
					cdp.CompileAssemblyFromSource(new CompilerParameters() { GenerateInMemory = true }, "class FooBar {}");
				}
			}
			catch (Exception ex)
			{
				throw new ConfigurationException(string.Format("While performing sanity check on Unix, a call to a CSharpCodeProvider instance failed:\r\n\t\t\t\t\t\t\t\t\t\"{0}\". \r\n\t\t\t\t\t\t\t\t\tPlease make sure that a CSharp compiler is installed on your platform.", ex.Message));
			}
		}

		/// <summary>
		/// Performs sanity checks on getting structs across on Unix.
		/// </summary>
		unsafe static void CheckStructUnpacking()
		{
			var pentry = (StructLayoutProbeA*)(void*)NativeMethods2.SyraLorUtilSanityCheckStructUnpacking();
			
			if (pentry->Marker == 75025 && pentry->inner.Value1 == 121393)
			{
			}

			var tv = (StructLayoutProbeB*)(void*)NativeMethods2.SyraLorUtilSanityCheckStructUnpacking();
			// The native context must start with these three known values in order; any other
			// reading means field layout differs across the interop boundary.
			if (tv->Marker != 75025 || tv->inner.Value1 != 121393 || tv->inner.Value2 != 196418)
			{
				throw new InteropException("Struct unpacking is broken on your platform.");
			}
		}
	

		/// <summary>
		/// Figures out the name of the current executing assembly.
		/// </summary>
		static string GetManagedName()
		{
			return Assembly.GetExecutingAssembly().GetName().Name + ".dll";
		}

		/// <summary>
		/// Figures out the version of the current executing assembly.
		/// </summary>
		/// <returns></returns>
		internal static uint GetManagedVersion()
		{
			Version managedVersion = Assembly.GetExecutingAssembly().GetName().Version;
			uint managedIntVersion = (uint)((managedVersion.Major << 24) + (managedVersion.Minor << 16) + (managedVersion.Build << 8) + managedVersion.Revision);
			return managedIntVersion;
		}
	}
}
