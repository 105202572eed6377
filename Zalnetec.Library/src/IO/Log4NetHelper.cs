/*
 * Maintenance helpers for the log4net repository: flushing buffered appenders and pruning log
 * files. Both cleanup methods find the log directory through the first configured appender and do
 * nothing unless that appender is a RollingFileAppender.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Appender;

namespace Zalnetec.Library.IO;

public class Log4NetHelper
{
	public void FlushBuffers()
	{
		var appenders = log4net.LogManager.GetRepository().GetAppenders();

		foreach (var appender in appenders)
		{
			var bufferingAppenderSkeleton = appender as BufferingAppenderSkeleton;
			if (bufferingAppenderSkeleton != null)
			{
				bufferingAppenderSkeleton.Flush();
			}
		}
	}

	/// <summary>
	/// Alle Log-Dateien löschen, die vor dem angegebenen Datum erstellt wurden
	/// </summary>
	public void CleanUp(DateTime date)
	{
		string path = string.Empty;

		var appender = GetDefaultAppender() as RollingFileAppender;
		if ( appender != null )
		{
			path = Path.GetDirectoryName(appender.File);

			var directory = new DirectoryInfo( path );

			foreach ( var file in directory.GetFiles() )
			{
				// Deletes every file in the log directory whose creation time is before date,
				// whatever its name or extension.
				if ( file.CreationTime < date )
				{
					file.Delete();
				}
			}
		}
	}

	/// <summary>
	/// Alle Log-Dateien mit dem angegebenen Präfix löschen, bis auf die neuesten filesToKeep Dateien
	/// </summary>
	public void CleanUp( int filesToKeep, string logFilePrefix, string filterExtension = "*.log")
	{
		string path = string.Empty;

		var appender = GetDefaultAppender() as RollingFileAppender;
		if ( appender != null )
		{
			path = Path.GetDirectoryName( appender.File );

			var directory = new DirectoryInfo( path );
			// Files are sorted newest first, so the first filesToKeep files with the prefix are
			// kept and every later one is deleted. For example, with filesToKeep 2 and four
			// matching logs, the two oldest are removed. Files without the prefix are neither
			// counted nor deleted.
			var files = directory.GetFiles( filterExtension ).OrderByDescending( f => f.CreationTime );

			int counter = 0;

			foreach ( var file in files )
			{
				if( file.Name.StartsWith( logFilePrefix ) )
				{
					if( counter >= filesToKeep )
					{
						file.Delete();
					}
					else
					{
						counter++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the first appender of the default repository, or null if none is configured; both
	/// CleanUp overloads depend on this being the rolling file appender.
	/// </summary>
	public log4net.Appender.IAppender GetDefaultAppender()
	{
		return  log4net.LogManager.GetRepository().GetAppenders().FirstOrDefault();
	}
}
