/*
 * Finds the directory that holds the executing assembly by removing a file-URI prefix from its
 * code base, and joins relative paths onto that directory.
 */
using System.IO;
using System.Reflection;

namespace Zalnetec.Library;

public static class ApplicationHelper
{
    public static string GetApplicationDirectory()
    {
		string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
		string path = codeBase;
		if( codeBase.StartsWith( "file:\\" ) )
		{
			path = codeBase.Substring( 6 );
		}
		else if( codeBase.StartsWith( "file:///" ) )
		{
			path = codeBase.Substring( 8 );
		}
		else if( codeBase.StartsWith( "file://" ) )
		{
			path = codeBase.Substring( 7 );
			if( Path.IsPathRooted( path ) == false )
			{
				path = @"\\" + path;
			}
		}

		return Path.GetDirectoryName( path );
	}

	public static string CombineWithApplicationDirectory(string path)
	{
		string baseDir = GetApplicationDirectory();
		return Path.Combine(baseDir, path);
	}
}
