/*
 * Extension methods that get log4net loggers from an instance, a type or a name, write a start-up
 * header with assembly, version, user and machine, and log at the Trace, Fine and Verbose levels,
 * which ILog has no shortcut for.
 */
using System;
using System.Reflection;
using log4net;
using log4net.Core;

namespace Zalnetec.Library.Logging;

public static class Log4NetExtensions
{
	public static ILog GetLogger<T>(this T instance)
	{
		// Uses the runtime type, so an instance of a derived class gets a logger named after the
		// derived class. A null reference instance throws.
		return LogManager.GetLogger(instance.GetType());
	}

	public static ILog GetLogger(this Type type)
	{
		return LogManager.GetLogger(type);
	}

	public static ILog GetLogger(string name)
	{
		return LogManager.GetLogger(name);
	}

	public static void LogApplicationHeader( this ILog ilog )
	{
		var entryAssembly = Assembly.GetEntryAssembly();

		ilog.Info( "" );
		ilog.Info( "***********************************************************" );
		ilog.Info( $"{entryAssembly.GetName().Name} {entryAssembly.GetName().Version.ToString()} / {Environment.UserName} @ {Environment.MachineName}" );
	}

	public static void Trace(this ILog log, object message)
	{
		// Writes through the underlying ILogger with no caller type and no exception attached.
		log.Logger.Log( null, Level.Trace, message, null );
	}

	public static void Fine(this ILog log, object message)
	{
		log.Logger.Log( null, Level.Fine, message, null );
	}

	public static void Verbose( this ILog log, object message )
	{
		log.Logger.Log( null, Level.Verbose, message, null );
	}
}
