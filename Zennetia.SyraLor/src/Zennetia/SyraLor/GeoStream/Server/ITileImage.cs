using System;
using System.IO;
using System.Web;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Disposable, so release each tile image once it has been written.
	/// </summary>
	public interface ITileImage : IDisposable
	{
		/// <summary>
		/// Writes the tile to an httpResponse
		/// </summary>
		/// <param name="response">The HTTPresponse object we are writing the image to.</param>
		void WriteToResponse(HttpResponse response);

		/// <summary>
		/// Writes the tile to an httpResponse and sets the imageSizeBytes to the number of bytes used.
		/// </summary>
		void WriteToResponse(HttpResponse response, out int imageSizeBytes);

		/// <summary>
		/// Writes the tile to the output stream
		/// </summary>
		/// <param name="outStream">The output stream that we write the tile to.</param>
		void WriteToStream(Stream outStream);
	}
}
