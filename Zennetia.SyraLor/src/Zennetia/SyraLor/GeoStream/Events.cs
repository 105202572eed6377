/*
 * Obsolete static wrappers that forward each logging call to the matching Log method: errors to
 * Error, status to Info, warnings to Warn and exceptions to LogException; the false argument makes
 * their use a compiler warning, not an error.
 */
using System;
using Zennetia.SyraLor.Diagnostics;
using Exception = System.Exception;


namespace Zennetia.SyraLor.GeoStream
{
	[Obsolete("Use Zennetia.SyraLor.Diagnostics.Log instead", false)]
	public static class Events
	{
		[Obsolete]
		public static void LogError(string message)
		{
			Log.Error(message);
		}

		[Obsolete]
		public static void LogStatus(string message)
		{
			Log.Info(message);
		}

		[Obsolete]
		public static void LogWarning(string message)
		{
			Log.Warn(message);
		}

		[Obsolete]
		public static void LogException(Exception ex)
		{
			Log.LogException(ex);
		}
	}
}
