using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace NativeInterop
{
	/// <summary>
	/// Helper Functions for the AppDomain
	/// </summary>
	class AssemblyLoader
	{
		/// <summary>
		/// Finds all the assemblies that are in the same directory as the calling code.
		/// </summary>
		/// <returns>Dictionary of assemblies found in the directory mapping from the assembly name to the assembly</returns>
		public static Dictionary < String, Assembly > LoadAssemblies ( )
		{
			Assembly callingAssembly = Assembly.GetCallingAssembly ( );
			Assembly executingAssembly = Assembly.GetExecutingAssembly ( );
			Dictionary < String, Assembly > assemblys = new Dictionary < String, Assembly > ( );
			
			String [ ] dlls = Directory.GetFiles ( Path.GetDirectoryName ( new Uri ( callingAssembly.GetName ( ).CodeBase ).LocalPath ) );
			
			foreach ( String dll in dlls )
			{
				Assembly loadedasm = null;
				
				try { loadedasm = Assembly.Load ( Path.GetFileNameWithoutExtension ( dll ) ); }
				catch ( System.IO.IOException ) { }
				catch ( BadImageFormatException ) { continue; }
				
				if ( ( loadedasm == null ) )
				{
					try
					{
						loadedasm = Assembly.LoadFrom ( dll );
						if ( loadedasm == null ) { continue; }
					}
					catch ( BadImageFormatException ) { continue; }
					catch ( System.IO.IOException ) { continue; }
				}
				assemblys [ loadedasm.FullName ] = loadedasm;
			}
			
			assemblys [ callingAssembly.FullName ] = callingAssembly;
			assemblys [ executingAssembly.FullName ] = executingAssembly;

			return assemblys;
		}
	}
}
