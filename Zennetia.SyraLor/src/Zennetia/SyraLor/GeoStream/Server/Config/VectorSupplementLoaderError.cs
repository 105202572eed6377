using System;

namespace Zennetia.SyraLor.GeoStream.Server.Config
{
	/// <summary>
	/// vectorsupplement.config is wrong; the message says where.
	/// </summary>
	public class VectorSupplementLoaderError : Exception
	{
		public VectorSupplementLoaderError(string message)
			: base(message)
		{
		}
	}
}
