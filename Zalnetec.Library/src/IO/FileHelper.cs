/*
 * Filesystem helpers: a depth-first search for a file name, checks for whether a file is locked or
 * a directory is writable, deletion by name substring, and a recursive folder copy. FindFile and
 * CopyFolder call themselves for each subdirectory. DeleteLike logs its failures through the
 * log4net extension instead of throwing, and the two checks turn exceptions into a bool.
 */
using System;
using System.IO;
using Zalnetec.Library.Logging;

namespace Zalnetec.Library.IO;

public class FileHelper
{
	/// <summary>
	/// Searches depth-first. It compares the file names in the directory itself first, with an
	/// exact, case-sensitive match, then walks each subdirectory in turn. It returns the first full
	/// path it finds, or null when nothing matches.
	/// </summary>
	public static string FindFile(string filename, DirectoryInfo directory, bool recursive)
	{
		string foundFile = null;

		// Aktuelles Verzeichnis prüfen
		foreach (var file in directory.GetFiles())
		{
			if (file.Name.Equals(filename))
			{
				return file.FullName;
			}
		}

		// evtl. Unterverzeichnisse prüfen
		if (recursive)
		{
			foreach (var subDirectory in directory.GetDirectories())
			{
				foundFile = FindFile(filename, subDirectory, recursive);

				if (!String.IsNullOrEmpty(foundFile))
				{
					return foundFile;
				}
			}
		}

		return foundFile;
	}

	/// <summary>
	/// A file counts as open when opening it for reading raises an IOException; a missing file is
	/// not reported as false but raised as FileNotFoundException.
	/// </summary>
	public static bool IsOpen( string filename )
	{
		try
		{
			if (!File.Exists(filename))
			{
				throw new FileNotFoundException( "Die Datei existiert nicht!", filename );
			}

			FileStream fs = new FileStream( filename, FileMode.Open, FileAccess.Read );
			fs.Close();

			return false;
		}
		catch (FileNotFoundException)
		{
			// This rethrow is needed because FileNotFoundException derives from IOException and
			// would otherwise reach the next handler and return true.
			throw;
		}
		catch (IOException)
		{
			return true;
		}
	}

	public static bool HasWriteAccess( string directory )
	{
		try
		{
			// Creates an empty probe file in the directory and then deletes it. Any exception, not
			// only an access error, gives false.
			var filename = Path.Combine( directory, new System.Guid().ToString() );

			using( File.Create(filename) )
			{}

			File.Delete( filename );

			return true;
		}
		catch(Exception)
		{
			return false;
		}
	}

	public static void DeleteLike(string directory, string filePattern)
	{
		try
		{
			foreach (FileInfo file in new DirectoryInfo(directory).GetFiles())
			{
				// The match is a plain substring test on the file name, not a wildcard pattern.
				// The first error stops the loop and is logged, not thrown.
				if(file.Name.Contains(filePattern))
				{
					file.Delete();
				}
			}
		}
		catch (Exception ex)
		{
			typeof( FileHelper ).GetLogger().Error( ex.ToString() );
		}
	}

	public static void CopyFolder(string sourceFolder, string destFolder)
	{
		if (!Directory.Exists( destFolder ))
		{
			Directory.CreateDirectory( destFolder );
		}

		string[] files = Directory.GetFiles( sourceFolder );
		foreach(string file in files)
		{
			string filename = Path.GetFileName( file );
			string destFile = Path.Combine( destFolder, filename );
			// File.Copy without overwrite throws when the target file already exists, which stops
			// the copy partway through.
			File.Copy( file, destFile );
		}


		string[] folders = Directory.GetDirectories( sourceFolder );
		foreach (string folder in folders)
		{
			string name = Path.GetFileName( folder );
			string dest = Path.Combine(destFolder,  name  );
			CopyFolder( folder, dest );
		}
	}
}
