using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zennetia.SyraLor.Compiler.Assembler
{
	/// <summary>
	/// The string table written after the compiled code: each string as its UTF-8 byte count
	/// followed by the bytes.
	/// </summary>
	internal class StringTableWriter
	{
		readonly List<string> strings = new List<string>();

		public int Count
		{
			get { return strings.Count; }
		}

		public void WriteBinary(Stream stream)
		{
			foreach (string text in strings)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				stream.Write(System.BitConverter.GetBytes(bytes.Length), 0, 4);
				stream.Write(bytes, 0, bytes.Length);
			}
			stream.Flush();
		}
	}
}
