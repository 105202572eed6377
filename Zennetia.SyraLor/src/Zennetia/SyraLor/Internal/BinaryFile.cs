/*
 * Writes a binary file through a UTF-8 BinaryWriter. A new file starts with two 32-bit header
 * integers, which are zero unless given, while append mode writes nothing before the caller's
 * data. WriteString uses OffSet to keep each string 4-byte aligned.
 */
using System;
using System.IO;
using System.Text;

namespace Zennetia.SyraLor.Internal
{
	public class BinaryFile
	{
		BinaryWriter bw;
		// It would have been nice to make this class implicitly cast to the writer,
		// but c# does not allow this

		public BinaryFile( String filename )
		{
			init( filename, false, 0, 0 );
		}

		public BinaryFile( String filename, int header_a, int header_b )
		{
			init( filename, false, header_a, header_b );
		}

		public BinaryFile( String filename, bool append )
		{
			init( filename, append, 0, 0 );
		}

		public UInt32 OffSet
		{
			get { return (uint)bw.BaseStream.Position; }
		}

		private void init( String filename, bool append, int header_a, int header_b )
		{
			if ( !append )
			{
				FileStream f = File.Create( filename );
				bw = new BinaryWriter( f, Encoding.UTF8 );
				bw.Write( header_a );
				bw.Write( header_b );
			}
			else
			{
				FileStream f = File.Open( filename, FileMode.Append, FileAccess.Write );
				bw = new BinaryWriter( f, Encoding.UTF8 );
			}
		}

		public BinaryWriter Out
		{
			get { return bw; }
		}

		/// <summary>
		/// Writes raw bytes without the length prefix that BinaryWriter.Write(string) would add,
		/// then one zero byte, then zero padding up to a multiple of 4; for example "ab" written at
		/// offset 8 ends at 11 and gets one pad byte, reaching 12.
		/// </summary>
		public void WriteString( String str )
		{
			byte[] u = Encoding.UTF8.GetBytes( str );
			bw.Write( u );
			bw.Write( '\0' );
			while ( ( OffSet & 3 ) != 0 ) bw.Write( '\0' );
		}

		public void Close()
		{
			bw.Close();
		}

		public int WriteInt32( System.Data.IDataReader reader, int col )
		{
			// A null or DBNull column is both written and returned as 0.
			int res = (reader[col] == null || reader.IsDBNull( col )) ? 0 : reader.GetInt32( col );
			bw.Write( res );
			return res;
		}
	}
}
