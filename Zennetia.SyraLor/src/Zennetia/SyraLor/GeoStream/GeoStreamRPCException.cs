using System;

namespace Zennetia.SyraLor.GeoStream
{
	/// <summary>
	/// A JSON-RPC call to a GeoStream server failed: the method is unknown or was called wrongly,
	/// or it threw (the server's exception is the inner exception).
	/// </summary>
	public class GeoStreamRPCException : Exception
	{
		public GeoStreamRPCException(string message)
			: base(message)
		{
		}

		public GeoStreamRPCException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
