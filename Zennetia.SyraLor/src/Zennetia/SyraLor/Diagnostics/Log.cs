/*
 * Exposes a static logging front end that forwards every call to one shared EventLogger. The
 * obsolete per-level notification events adapt old string-based callbacks. Each subscriber is
 * wrapped in a LogEventHandler that filters entries by LogType, and that wrapper is attached to
 * LogEvent. A per-event dictionary maps each callback to its wrapper, so removal can detach the
 * same wrapper.
 */
#region
using System;
using System.Collections.Generic;
using System.ComponentModel;
#endregion
namespace Zennetia.SyraLor.Diagnostics
{
    public static class Log
    {
		#region Public and Protected

		/// <summary>
		/// Single instance behind all members; subscriptions made through LogEvent and entries
		/// written through the methods meet here.
		/// </summary>
		private static readonly EventLogger eventLogger = new EventLogger();

		[Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
		public delegate void LogDelegate(string message);

		[Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
		public delegate void ExceptionLogDelegate(string message, Exception exception);

		/// <summary>
		/// Forwards subscriptions straight to the shared logger's event; the obsolete notification
		/// events below also subscribe through here.
		/// </summary>
		public static event LogEventHandler LogEvent
		{
			add { eventLogger.LogEvent += value; }
			remove { eventLogger.LogEvent -= value; }
		}

		public static ILogger Logger
		{
			get { return eventLogger; }
		}

		/// <summary>
		/// Returns whatever the shared logger produces for the category; no state is kept here.
		/// </summary>
		public static ILogger WithCategory(string category)
		{
			return eventLogger.WithCategory(category);
		}

		public static void LogException(Exception ex)
		{
			eventLogger.LogException(ex);
		}

		public static void LogException(Exception ex, string message, params object[] formatArgs)
		{
			eventLogger.LogException(ex, message, formatArgs);
		}

		public static void Trace(string message, params object[] formatArgs)
		{
			eventLogger.Trace(message, formatArgs);
		}

		public static void Debug(string message, params object[] formatArgs)
		{
			eventLogger.Debug(message, formatArgs);
		}

		public static void Info(string message, params object[] formatArgs)
		{
			eventLogger.Info(message, formatArgs);
		}

        public static void Incoming(string message, params object[] formatArgs)
        {
            eventLogger.Incoming(message, formatArgs);
        }

        public static void Outgoing(string message, params object[] formatArgs)
        {
            eventLogger.Outgoing(message, formatArgs);
        }

		public static void Warn(string message, params object[] formatArgs)
		{
			eventLogger.Warn(message, formatArgs);
		}

		public static void Error(string message, params object[] formatArgs)
		{
			eventLogger.Error(message, formatArgs);
		}

		[Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
		public static event LogDelegate VerboseNotification
		{
			add
			{
				var onVerbose = value;
				AttachEvent(onVerbose, verboseHandlers, delegate(LogEntry logEvent)
				{
					// Passes the message on when the entry's LogType has the Trace or Debug flag;
					// other entries are ignored.
					if ((logEvent.LogType & (LogType.Trace | LogType.Debug)) != 0)
						onVerbose(logEvent.Message);
				});
			}
			remove { DetachEvent(value, verboseHandlers); }
		}

		[Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
		public static event LogDelegate StatusNotification
		{
			add
			{
				var onInfo = value;
				AttachEvent(onInfo, statusHandlers, delegate(LogEntry logEvent)
				{
					if ((logEvent.LogType & LogType.Info) != 0)
						onInfo(logEvent.Message);
				});
			}
			remove { DetachEvent(value, statusHandlers); }
		}
		[Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
		public static event LogDelegate WarningNotification
		{
			add
			{
				var onWarn = value;
				AttachEvent(onWarn, warningHandlers, delegate(LogEntry logEvent)
				{
					if ((logEvent.LogType & LogType.Warn) != 0)
						onWarn(logEvent.Message);
				});
			}
			remove { DetachEvent(value, warningHandlers); }
		}
		[Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
		public static event LogDelegate ErrorNotification
		{
			add
			{
				var onError = value;
				AttachEvent(onError, errorHandlers, delegate(LogEntry logEvent)
				{
					// Errors are split by Exception: entries without one reach ErrorNotification,
					// and entries with one reach ExceptionNotification instead, so a single error
					// entry is never delivered to both.
					if ((logEvent.LogType & LogType.Error) != 0 && logEvent.Exception == null)
						onError(logEvent.Message);
				});
			}
			remove { DetachEvent(value, errorHandlers); }
		}
		[Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
		public static event ExceptionLogDelegate ExceptionNotification
		{
			add
			{
				var onError = value;
				AttachEvent(onError, exceptionHandlers, delegate(LogEntry logEvent)
				{
					if ((logEvent.LogType & LogType.Error) != 0 && logEvent.Exception != null)
						onError(logEvent.Message, logEvent.Exception);
				});
			}
			remove { DetachEvent(value, exceptionHandlers); }
		}

		/// <summary>
		/// Subscribes the wrapper only when the callback is not already a key, so adding the same
		/// callback twice yields one subscription and the second wrapper is dropped. Locking the
		/// dictionary keeps the check, insert and subscribe together against a concurrent add or
		/// remove on the same event.
		/// </summary>
		[Obsolete]
		private static void AttachEvent<TDelegate>(TDelegate onLog, Dictionary<TDelegate, LogEventHandler> delegates, LogEventHandler eventHandler)
		{
			lock (delegates)
			{
				if (delegates.ContainsKey(onLog))
					return;
				delegates[onLog] = eventHandler;
				LogEvent += eventHandler;
			}
		}

		/// <summary>
		/// Looks up the wrapper created at attach time, since the callback itself was never
		/// subscribed; removing a callback that was never added does nothing.
		/// </summary>
		[Obsolete]
		private static void DetachEvent<TDelegate>(TDelegate onLog, Dictionary<TDelegate, LogEventHandler> delegates)
		{
			lock (delegates)
			{
				LogEventHandler eventHandler;
				if (!delegates.TryGetValue(onLog, out eventHandler))
					return;
				delegates.Remove(onLog);
				LogEvent -= eventHandler;
			}
		}

	    /// <summary>
	    /// Old names map one-to-one onto Info, Warn and Error with the same format arguments.
	    /// </summary>
	    [Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogStatus(string msg, params object[] args)
        {
            Info(msg, args);
        }

        [Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogWarning(string msg, params object[] args)
        {
            Warn(msg, args);
        }

        [Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogError(string msg, params object[] args)
        {
            Error(msg, args);
        }

        /// <summary>
        /// Legacy argument order with the message first; forwards with no format arguments.
        /// </summary>
        [Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogException(string msg, Exception ex)
        {
            LogException(ex, msg);
        }
        #endregion
        #region Private

        /// <summary>
        /// One map per obsolete event, keyed by the subscriber's callback and holding the filtering
        /// wrapper attached to LogEvent.
        /// </summary>
        [Obsolete]
        private static readonly Dictionary<LogDelegate, LogEventHandler> verboseHandlers =
			new Dictionary<LogDelegate, LogEventHandler>();

		[Obsolete]
		private static readonly Dictionary<LogDelegate, LogEventHandler> statusHandlers =
            new Dictionary<LogDelegate, LogEventHandler>();

		[Obsolete]
		private static readonly Dictionary<LogDelegate, LogEventHandler> warningHandlers =
            new Dictionary<LogDelegate, LogEventHandler>();

		[Obsolete]
		private static readonly Dictionary<LogDelegate, LogEventHandler> errorHandlers =
            new Dictionary<LogDelegate, LogEventHandler>();

		[Obsolete]
		private static readonly Dictionary<ExceptionLogDelegate, LogEventHandler> exceptionHandlers =
            new Dictionary<ExceptionLogDelegate, LogEventHandler>();
        #endregion
    }
}
