/*
 * Loads historical traffic files into one native handle and answers speed queries from it. The
 * constructor creates the handle, then Init checks each file's header and loads it into that
 * handle. The DataFiles setter expands path lists with wildcards and loads those files into the
 * same handle. Every native call runs under lock(this), and the handle is deleted once, by Dispose
 * or by the finalizer.
 */
namespace Zennetia.SyraLor.Traffic
{
	using System;
	using System.IO;
	using Zennetia.SyraLor.Util;
	using Zennetia.SyraLor.Internal;
	using Zennetia.SyraLor.Routing;
	using NativeInterop;
	using TimeZone = Zennetia.SyraLor.TimeZone;

	public class HistoricalTrafficSource : ITrafficSource, IGenericTrafficSource, INativeTrafficSource, IDisposable
	{		
		IntPtr source;
		bool disposed = false;

		/// <summary>
		/// By default this will search the current directory for GBHbitmap files
		/// </summary>
		public HistoricalTrafficSource() :
			this(System.IO.Directory.GetFiles(".", "*.gbhb"))
		{
		}

		public HistoricalTrafficSource(params string[] files)
		{
			source = NativeTrafficMethods.CreateHistoricalTraffic();
			Init(files);
		}

		public string DataFiles
		{
			set
			{
				lock (this)
				{
					Init(
						ArrayUtils.Concat(
						ArrayUtils.ConvertAll(
						value.Split(Path.PathSeparator),
						GetFileNames)));
				}
			}
		}

		private void Init(params string[] files)
		{
			lock (this)
			{
				SyraLorLicense.RequireTraffic();

				foreach (string file in files)
				{
					string filepath = Path.GetFullPath(Path.Combine(".", file));
					using (BinaryReader reader = new BinaryReader(File.OpenRead(filepath)))
					{
						// A file whose first four characters are "Geob" is rejected before
						// loading; since files load one by one, earlier files in the list stay
						// loaded when a later one throws.
						if (new string(reader.ReadChars(4)) == "Geob")
						{
							throw new FormatException("Historical Traffic file " + filepath + " is an unsupported format.");
						}
						reader.Close();
					}
					NativeTrafficMethods.LoadHistoricalTrafficFile(source, filepath);
				}
			}
		}

		private string[] GetFileNames(string filePath)
		{
			string directoryName = Path.GetDirectoryName(filePath);
			// An entry with no directory part, such as "*.gbhb", searches the current directory;
			// the file name part is used as the search pattern.
			DirectoryInfo directory = new DirectoryInfo(directoryName == string.Empty ? "." : directoryName);
			return
				 ArrayUtils.ConvertAll(
				 directory.GetFiles(Path.GetFileName(filePath)),
				 delegate(FileInfo file)
				 {
					 return file.FullName;
				 });
		}


		#region ITrafficSource Members

		public TrafficInfo GetTrafficInfo(string tmc, DateTime time)
		{
			lock (this)
			{
				return Traffic.GetTrafficSourceLinkSpeed(source, new string[] { tmc }, time, null);
			}
		}

		public TrafficInfo GetTrafficInfo(string tmc, DateTime time, TimeZone timeZone)
		{
			lock (this)
			{
				return Traffic.GetTrafficSourceLinkSpeed(source, new string[] { tmc }, time, timeZone);
			}
		}

		public DateTime CreatedTime
		{
			get
			{
				return DateTime.MinValue;
			}
		}

		IntPtr INativeTrafficSource.UnmanagedSource
		{
			get
			{
				return source;
			}
		}


		#endregion

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				NativeTrafficMethods.DeleteHistoricalTraffic(source);
				disposed = true;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		~HistoricalTrafficSource()
		{
			Dispose(false);
		}
	}

}
