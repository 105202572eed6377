using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Statistics could not be read from their store; the message is shown in place of the
	/// report.
	/// </summary>
	public class StatsStoreFetchException : Exception
	{
		public StatsStoreFetchException(string message)
			: base(message)
		{
		}

		public StatsStoreFetchException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
