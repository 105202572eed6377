using System;
using System.IO;

namespace NativeInterop
{
	/// <summary>
	/// File and stream copying for the disk tile cache.
	/// </summary>
	internal static class FileHelper
	{
		/// <summary>
		/// Writes the whole stream, from its start, to the file; the folders are made as needed.
		/// </summary>
		public static void SaveStreamToFile(string path, Stream stream)
		{
			var directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
			stream.Position = 0;
			using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				stream.CopyTo(file);
			}
		}

		/// <summary>
		/// The file's bytes in memory, so the file is not held open.
		/// </summary>
		public static Stream LoadFileToStream(string path)
		{
			return new MemoryStream(File.ReadAllBytes(path));
		}

		public static byte[] ReadBytesAt(Stream stream, int start, int count)
		{
			if (start < 0 || count < 0 || start + count > stream.Length)
				throw new ArgumentOutOfRangeException("start", "The range lies outside the stream.");
			var buffer = new byte[count];
			stream.Position = start;
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n == 0) throw new EndOfStreamException();
				read += n;
			}
			return buffer;
		}

		/// <summary>
		/// A new stream holding count bytes of the stream from start.
		/// </summary>
		public static Stream CopyRange(Stream stream, int start, int count)
		{
			return new MemoryStream(ReadBytesAt(stream, start, count));
		}
	}
}
