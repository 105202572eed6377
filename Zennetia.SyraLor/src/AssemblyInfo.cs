using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyDescription("SyraLor v1.0 for Windows .Net")]
[assembly: AssemblyProduct("SyraLor")]
[assembly: AssemblyCompany("Zennetia")]
[assembly: AssemblyCopyright("2003-2017. Zennetia LLC")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyDelaySign(false)]

[assembly: ComVisible(false)]

// Versioning
[assembly: AssemblyVersion("4.96.0.0")]
[assembly: InternalsVisibleTo("Zennetia.SyraLor.Tests")]
