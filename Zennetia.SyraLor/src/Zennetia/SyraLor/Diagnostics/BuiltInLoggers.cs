using System;
using System.IO;
using System.Text;

namespace Zennetia.SyraLor.Diagnostics
{
	/// <summary>
	/// Logger that doesn't log anything.
	/// </summary>
	public class NullLogger : AbstractLogger
	{
		/// <inheritdoc />
		public NullLogger()
		{
		}

		/// <inheritdoc />
		public override void WriteEntry(LogEntry entry)
		{
			//Does nothing
		}
	}

	/// <summary>
	/// Logger to a file.
	/// </summary>
	public class FileLogger : AbstractLogger
	{
		/// <summary>
		/// One megabyte in bytes... found this info online:
		/// http://stackoverflow.com/questions/180803/what-is-the-difference-between-a-mb-and-a-mib-in-terms-of-hard-disks
		/// </summary>
		private const int MB = 1048576;

		/// <summary>
		/// Full path, so later calls in this logger do not depend on the working directory
		/// changing.
		/// </summary>
		private readonly string _filename;
		/// <summary>
		/// Both thresholds are in megabytes; float.MaxValue means no rollover or pruning.
		/// </summary>
		private readonly float _sizeThreshold;
		private readonly float _oldSizeThreshold;
		private readonly bool _verbose;
		private StreamWriter _file;
		private string _fullFilename;
		private readonly TimeSpan _cleanupInterval = TimeSpan.FromMinutes(1);
		private DateTime _lastCleanupTime = DateTime.MinValue;

		/// <inheritdoc />
		public FileLogger(string filename)
			: this(filename, float.MaxValue, float.MaxValue)
		{
		}

		/// <inheritdoc />
		public FileLogger(string filename, bool verbose)
			: this(filename, float.MaxValue, float.MaxValue, verbose)
		{
		}

		/// <inheritdoc />
		public FileLogger(string filename, float sizeThreshold, float oldSizeThreshold)
			: this(filename, sizeThreshold, oldSizeThreshold, false)
		{
		}

		/// <summary>
		/// Create a file logger.
		/// </summary>
		/// <param name="filename">The desired name of the log file.</param>
		/// <param name="sizeThreshold">If the file becomes larger than this many megabytes, the log file is closed and a new one is opened.</param>
		/// <param name="oldSizeThreshold">If log files are becoming larger than this many megabytes, the oldest files are deleted until the total size is below this many megabytes.</param>
		/// <param name="verbose">If true, trace entries will be logged.</param>
		public FileLogger(string filename, float sizeThreshold, float oldSizeThreshold, bool verbose)
		{
			// Throws at once if the name is not a valid path, before any file is opened.
			_filename = Path.GetFullPath(filename);
			_sizeThreshold = sizeThreshold;
			_oldSizeThreshold = oldSizeThreshold;
			_verbose = verbose;
			OpenLogFile();
		}

		internal void OpenLogFile()
		{
			if (_file != null)
			{
				try
				{
					_file.Close();
				}
				catch (Exception)
				{
				}
				_file = null;
			}

			try
			{
				var path = Path.GetDirectoryName(_filename);
				var extension = Path.GetExtension(_filename);
				Directory.CreateDirectory(path);
				var i = -1;
				// The UTC timestamp is precise to the second; a _1, _2 suffix is added while a
				// name is already taken.
				var filename = Path.GetFileNameWithoutExtension(_filename) + DateTime.UtcNow.ToString("_yyMMdd_HHmmss");
				do
				{
					i++;
					string name;
					if (i != 0)
					{
						name = string.Format("{0}_{1}{2}", filename, i, extension);
					}
					else
					{
						name = string.Format("{0}{1}", filename, extension);
					}
					
					_fullFilename = Path.Combine(path, name);
				} while (File.Exists(_fullFilename));

				// If opening fails, _file stays null and every later entry is silently dropped.
				_file = new StreamWriter(_fullFilename, true, Encoding.UTF8);
				_file.AutoFlush = true;
				// Written through WriteEntry, so it is the first line of each new file.
				Info("Opened log (Version {0})", Settings.Version);
			}
			catch (Exception) //no log file :-(
			{
			}
		}

		/// <inheritdoc />
		public override void WriteEntry(LogEntry entry)
		{
			try
			{
				if (_file != null)
				{
					// The text is built before the Trace check and outside the lock.
					var logEntry = entry.ToString();
					if (!_verbose && entry.LogType == LogType.Trace)
						return;

					lock (this) {
						_file.Write(logEntry);

						// Size checks run at most once a minute, so a file can grow past its
						// threshold in between.
						if (DateTime.UtcNow - _lastCleanupTime > _cleanupInterval)
						{
							_lastCleanupTime = DateTime.UtcNow;
							if (GetTotalFileSize() > _oldSizeThreshold)
							{
								DeleteOldFiles();
							}

							var size = MBsFromBytes(new FileInfo(_fullFilename).Length);
							if (size > _sizeThreshold)
							{
								// Called inside the lock, so no write can reach a file that is
								// being closed.
								OpenLogFile();
							}
						}
					}
				}
			}
			catch (Exception)
			{
				
			}
		}

		private float MBsFromBytes(float size)
		{
			return size/MB;
		}

		private string[] GetLogFilenames()
		{
			// Only files ending in .log match, so a log name with another extension is never
			// counted or deleted.
			return Directory.GetFiles(Path.GetDirectoryName(_filename), Path.GetFileNameWithoutExtension(_filename) + "*.log");
		}

		private void DeleteOldFiles()
		{
			// Pruning is skipped unless the total limit is above the size of a single file.
			if (_oldSizeThreshold > _sizeThreshold)
			{
				var files = GetLogFilenames();
				// Oldest first by creation time; the current file is never deleted.
				Array.Sort(files, (a, b) => File.GetCreationTime(a).CompareTo(File.GetCreationTime(b)));
				foreach (var file in files)
				{
					if (file != _fullFilename)
					{
						File.Delete(file);
						if (GetTotalFileSize() < _oldSizeThreshold)
						{
							break;
						}
					}
				}
			}
		}

		private float GetTotalFileSize()
		{
			float size = 0;
			foreach (var file in GetLogFilenames())
			{
				var fileInfo = new FileInfo(file);
				size += MBsFromBytes(fileInfo.Length);
			}
			return size;
		}
	}

	/// <summary>
	/// Logger which triggers an event handler each time a log entry is written.
	/// </summary>
	public class EventLogger : AbstractLogger
	{
		/// <inheritdoc />
		public EventLogger()
		{
		}

		/// <summary>
		/// Callback.
		/// </summary>
		public event LogEventHandler LogEvent;

		/// <inheritdoc />
		public override void WriteEntry(LogEntry entry)
		{
			// The delegate is copied first, so a handler removed in between cannot leave a null to
			// call.
			var del = LogEvent;
			if (del != null)
				del(entry);
		}
	}
}
