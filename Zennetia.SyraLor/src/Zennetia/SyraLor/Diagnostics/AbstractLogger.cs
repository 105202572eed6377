using System;
using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.Diagnostics
{
	/// <summary>
	/// Abstract base implementation of ILogger
	/// </summary>
	public abstract class AbstractLogger : ILogger
	{
		/// <summary>
		/// Writes a log entry. All standard methods reduce to this.
		/// Override this method in subclasses to provide a custom
		/// log handler.
		/// </summary>
		public abstract void WriteEntry(LogEntry entry);

		#region Derived Loggers

		/// <summary>
		/// Create a derived logger which assigns each entry a Category.
		/// </summary>
		public virtual ILogger WithCategory(string category)
		{
			// Only sets the category on entries that have none, so an inner category wins when
			// loggers are nested.
			return new CategoryLogger(category, this);
		}

		/// <summary>
		/// Create a derived logger which assigns each entry 'requestId' and
		/// 'requestString'.
		/// </summary>
		public virtual ILogger WithRequest(string requestId, RequestStringDelegate req)
		{
			// Starting in Forward means every entry is passed on, not only entries after an error.
			return new RequestLogger(requestId, req, RequestLoggerState.Forward, this);
		}

		/// <summary>
		/// Create a derived logger which assigns each entry one or more properties
		/// </summary>
		internal virtual ILogger WithNamedProperties(List<Pair<string, object>> properties)
		{
			// Replaces any properties an entry already has instead of merging with them.
			return new PropertyLogger(properties, this);
		}

		#endregion

		/// <summary>
		/// Log an exception.  Optionally formatted with the extra parameters.
		/// For instance:  LogException(ex, "Got exception for {0} with ({1},{2}).",
		///     path, from, to
		/// )
		/// </summary>
		public void LogException(Exception ex)
		{
			WriteEntry(LogEntry.CreateError(ex));
		}

		/// <summary>
		/// Log an exception.  Optionally formatted with the extra parameters.
		/// For instance:  LogException(ex, "Got exception for {0} with ({1},{2}).",
		///     path, from, to
		/// )
		/// </summary>
		public void LogException(Exception ex, string message, params object[] formatArgs)
		{
			WriteEntry(LogEntry.CreateError(ex, message, formatArgs));
		}

		/// <summary>
		/// Log a Trace entry.  Optionally formatted with the extra parameters.
		/// For instance:  Trace("Got path {0} with ({1},{2}).",
		///     path, from, to
		/// )
		/// </summary>
		public void Trace(string message, params object[] formatArgs)
		{
			WriteEntry(LogEntry.CreateTrace(message, formatArgs));
		}

		/// <summary>
		/// Log a Debug entry.  Optionally formatted with the extra parameters.
		/// For instance:  Debug("Got path {0} with ({1},{2}).",
		///     path, from, to
		/// )
		/// </summary>
		public void Debug(string message, params object[] formatArgs)
		{
			WriteEntry(LogEntry.CreateDebug(message, formatArgs));
		}

		/// <summary>
		/// Log an info entry.  Optionally formatted with the extra parameters.
		/// For instance:  Info("Got path {0} with ({1},{2}).",
		///     path, from, to
		/// )
		/// </summary>
		public void Info(string message, params object[] formatArgs)
		{
			WriteEntry(LogEntry.CreateInfo(message, formatArgs));
		}

		/// <summary>
		/// Log an incoming data entry.  Incoming data is noted with
		/// the '&lt;&lt;&lt;&lt;' operator
		/// Optionally formatted with the extra parameters.
		/// For instance:  Incoming("Got data {0} with ({1},{2}).",
		///     path, from, to
		/// )
		/// </summary>
		public void Incoming(string message, params object[] formatArgs)
		{
			WriteEntry(LogEntry.CreateIncoming(message, formatArgs));
		}

		/// <summary>
		/// Log an outgoing data entry.  Outgoing data is noted with
		/// the '&gt;&gt;&gt;&gt;' operator
		/// Optionally formatted with the extra parameters.
		/// For instance:  Outgoing("Sending @toUrl @toData
		/// )
		/// </summary>
		public void Outgoing(string message, params object[] formatArgs)
		{
			WriteEntry(LogEntry.CreateOutgoing(message, formatArgs));
		}

		/// <summary>
		/// Log a warning.
		/// Optionally formatted with the extra parameters.
		/// </summary>
		public void Warn(string message, params object[] formatArgs)
		{
			WriteEntry(LogEntry.CreateWarn(message, formatArgs));
		}

		/// <summary>
		/// Log an error.  Errors are characterized when Type = Error.
		/// Optionally formatted with the extra parameters.
		/// </summary>
		public void Error(string message, params object[] formatArgs)
		{
			WriteEntry(LogEntry.CreateErrorMessage(message, formatArgs));
		}
	}
}
