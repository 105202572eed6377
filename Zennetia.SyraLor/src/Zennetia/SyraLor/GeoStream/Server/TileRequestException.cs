using System.Net;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A tile request that cannot be served, with the HTTP status to answer it with.
	/// </summary>
	public class TileRequestException : GeoStreamException
	{
		public TileRequestException(int statusCode, string message)
			: base(message, (HttpStatusCode)statusCode)
		{
		}
	}
}
