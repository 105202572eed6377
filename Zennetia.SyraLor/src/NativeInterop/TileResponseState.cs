using System.Net;

using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// Holds the outcome of a tile request.
	/// </summary>
	internal class TileResponseState
	{
		internal ITileImage TileImage;
		internal string Body;
		internal ThreadResult Result;
		/// <summary>
		/// Starts as OK, so a state whose status is never changed reports success.
		/// </summary>
		internal HttpStatusCode StatusCode = HttpStatusCode.OK;
	}
}
