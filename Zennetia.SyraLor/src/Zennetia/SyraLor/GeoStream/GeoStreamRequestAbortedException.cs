using System;

namespace Zennetia.SyraLor.GeoStream
{
	/// <summary>
	/// A request to a GeoStream server was cancelled before its answer arrived.
	/// </summary>
	public class GeoStreamRequestAbortedException : Exception
	{
		public GeoStreamRequestAbortedException()
			: base("The GeoStream request was aborted.")
		{
		}
	}
}
