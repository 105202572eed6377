/*
 * Holds one log record: its type, UTC time, thread, optional category and request data, message,
 * exception and named properties. Static factories build each kind of entry. Setters are internal,
 * so wrapping loggers can fill in fields as the entry passes through them. ToString renders one
 * line: a prefix, time, thread, optional request id and category, then the body and the exception
 * chain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Zennetia.SyraLor.Diagnostics
{
	/// <summary>
	/// A log entry.
	/// </summary>
	public class LogEntry
	{
		/// <summary>
		/// Time and thread are captured when the entry is built, so they record the caller that
		/// logs it and not the moment a logger writes it.
		/// </summary>
		internal LogEntry(LogType type)
		{
			LogType = type;
			Time = DateTime.UtcNow;
			ManagedThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		private static readonly string NewLine = Environment.NewLine;
		#region Constructors

		internal static LogEntry CreateError(Exception exception)
		{
			return new LogEntry(LogType.Error) {Exception = exception};
		}

		internal static LogEntry CreateError(Exception exception, string message, params object[] formatArgs)
		{
			return new LogEntry(LogType.Error) {Exception = exception, Message = CoalesceFormat(message, formatArgs)};
		}

		internal static LogEntry CreateTrace(string message, params object[] formatArgs)
		{
			return new LogEntry(LogType.Trace) {Message = CoalesceFormat(message, formatArgs)};
		}

		internal static LogEntry CreateDebug(string message, params object[] formatArgs)
		{
			return new LogEntry(LogType.Debug) {Message = CoalesceFormat(message, formatArgs)};
		}

		internal static LogEntry CreateInfo(string message, params object[] formatArgs)
		{
			return new LogEntry(LogType.Info) {Message = CoalesceFormat(message, formatArgs)};
		}

		internal static LogEntry CreateIncoming(string message, params object[] formatArgs)
		{
			// Incoming and outgoing entries are of type Info; only Direction marks them, and
			// ToString turns it into the arrow prefix.
			return new LogEntry(LogType.Info) {Message = CoalesceFormat(message, formatArgs), Direction = LogDirection.Incoming};
		}

		internal static LogEntry CreateOutgoing(string message, params object[] formatArgs)
		{
			return new LogEntry(LogType.Info) {Message = CoalesceFormat(message, formatArgs), Direction = LogDirection.Outgoing};
		}

		internal static LogEntry CreateWarn(string message, params object[] formatArgs)
		{
			return new LogEntry(LogType.Warn) {Message = CoalesceFormat(message, formatArgs)};
		}

		internal static LogEntry CreateErrorMessage(string message, params object[] formatArgs)
		{
			return new LogEntry(LogType.Error) {Message = CoalesceFormat(message, formatArgs)};
		}

		private static string CoalesceFormat(string message, object[] formatArgs)
		{
			// With no arguments the message is kept as written, so braces stay literal: Info("a
			// {0}") stores "a {0}", while Info("a {0}", 5) stores "a 5".
			return formatArgs.Length > 0 ? string.Format(message, formatArgs) : message;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Timestamp of the log entry.
		/// </summary>
		public DateTime Time
		{
			get { return _time; }
			internal set { _time = value; }
		}

		/// <summary>
		/// The type of log entry.
		/// </summary>
		public LogType LogType
		{
			get { return _logType; }
			internal set { _logType = value; }
		}

		public LogDirection Direction
		{
			get { return _direction; }
			internal set { _direction = value; }
		}

		/// <summary>
		/// Category of the log entry
		/// </summary>
		public string Category
		{
			get { return _category; }
			internal set { _category = value; }
		}

		/// <summary>
		/// The managed thread Id.
		/// </summary>
		public int ManagedThreadId
		{
			get { return _managedThreadId; }
			internal set { _managedThreadId = value; }
		}

		/// <summary>
		/// Request Id of the log entry, if applicable.
		/// </summary>
		public string RequestId
		{
			get { return _requestId; }
			internal set { _requestId = value; }
		}

		/// <summary>
		/// Request string of the log entry, if applicable.
		/// </summary>
		public string RequestString
		{
			get { return _requestString; }
			internal set { _requestString = value; }
		}

		/// <summary>
		/// Message of the log entry.
		/// </summary>
		public string Message
		{
			get { return _message; }
			internal set { _message = value; }
		}

		/// <summary>
		/// The exception associated with this log entry, if one exists.
		/// </summary>
		public Exception Exception
		{
			get { return _exception; }
			internal set { _exception = value; }
		}

		/// <summary>
		/// Optional set of named properties to include as part of the log entry.
		/// </summary>
		public virtual List<Pair<string, object>> NamedProperties
		{
			get{ return _namedProperties; }
			internal set { _namedProperties = value;}
		}

		#endregion

		private DateTime _time;
		private LogType _logType;
		private LogDirection _direction;
		private string _category;
		private int _managedThreadId;
		private string _requestId;
		private string _requestString;
		private string _message;
		private Exception _exception;
		private List<Pair<string, object>> _namedProperties;

		/// <summary>
		/// ToString
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			string prefix;
			// None gives "----", Incoming gives "<<<<", and any other value, Outgoing included,
			// gives ">>>>".
			switch (Direction)
			{
				case LogDirection.None:
					prefix = "----";
					break;
				case LogDirection.Incoming:
					prefix = "<<<<";
					break;
				default:
					prefix = ">>>>";
					break;
			}
			sb.Append(prefix);
			sb.Append(" ");
			// The "s" format is the sortable pattern yyyy-MM-ddTHH:mm:ss, with no fractional
			// seconds and no zone marker, even though Time is UTC.
			sb.Append(Time.ToString("s"));
			sb.Append(" ");
			sb.Append(ManagedThreadId);
			if (RequestId != null)
			{
				sb.Append(" ");
				sb.Append(RequestId);
			}
			if (Category != null)
			{
				sb.Append(" ");
				sb.Append(Category);
			}
			sb.Append(" - ");
			sb.Append(GetLogBody());
			sb.Append(GetExceptionString());
			sb.Append(NewLine);
			return sb.ToString();
		}

		/// <summary>
		/// Gets the string representation of the body, without timestamp, etc.
		/// </summary>
		protected virtual string GetLogBody()
		{
			var sb = new StringBuilder();
			if (!string.IsNullOrEmpty(Message))
			{
				sb.Append(Message);
			}

			// Only pairs with a non-null value are printed, as name: "value" joined by commas, and
			// the name is not quoted. A list whose values are all null prints nothing but still
			// counts as added.
			var added = !ArrayUtils.IsNullOrEmpty(NamedProperties);
			if (added)
			{
				var props = new List<string>(NamedProperties.Count);
				foreach (var pair in NamedProperties)
				{
					if (pair.second != null)
					{
						// For example, ("id", 7) prints id: "7", and ("tags", new[] {"a", "b"})
						// goes through the Array overload and prints tags: ["a", "b"].
						props.Add(pair.first + ": " + ToExportedString(pair.second));
					}
				}

				sb.Append(string.Join(", ", props.ToArray()));
			}

			// The newline before the exception text is added only when a message or properties
			// precede it; otherwise the exception follows " - " directly.
			if (Exception != null && (!string.IsNullOrEmpty(Message) || added))
			{
				sb.Append(NewLine);
			}

			return sb.ToString();
		}

		private static string ToExportedString(object val)
		{
			if (val == null)
			{
				// Top-level nulls are filtered out by GetLogBody, so this case comes from array
				// elements. Appending a null string adds nothing, so {null, "x"} prints [, "x"].
				return null;
			}
			var array = val as Array;
			if (array != null)
			{
				return ToExportedString(array);
			}

			return ToExportedString(val.ToString());
		}

		private static string ToExportedString(string val)
		{
			// Backslashes are doubled before quotes are escaped, so a"b becomes "a\"b". In the
			// other order, the backslash added for the quote would itself be doubled.
			return string.Format("\"{0}\"", val.Replace(@"\", @"\\").Replace(@"""", @"\"""));
		}

		private static string ToExportedString(Array array)
		{
			var sb = new StringBuilder("[");
			if (!ArrayUtils.IsNullOrEmpty(array))
			{
				sb.Append(ToExportedString(array.GetValue(0)));
				for (var i = 1; i < array.Length; ++i)
				{
					sb.Append(", ");
					sb.Append(ToExportedString(array.GetValue(i)));
				}
			}
			sb.Append("]");
			return sb.ToString();
		}

		/// <summary>
		/// Gets a stack trace of a possibly thrown exception if it exists.
		/// </summary>
		public string GetExceptionString()
		{
			var sb = new StringBuilder();
			if (Exception != null)
			{
				var ex = Exception;
				// Each exception in the InnerException chain is appended with a newline between
				// links. The base Exception.ToString already includes inner exceptions, so their
				// text can appear twice.
				while (ex != null)
				{
					sb.Append(ex);
					var typeLoadException = ex as ReflectionTypeLoadException;
					if (typeLoadException != null)
					{
						// Loader exceptions follow directly after the outer text, with no newline
						// between them.
						foreach (var exception in typeLoadException.LoaderExceptions)
						{
							sb.Append(string.Format("Load exception: {0}", exception));
						}
					}
					if (ex.InnerException != null)
					{
						sb.Append(NewLine);
					}
					ex = ex.InnerException;
				}
			}
			return sb.ToString();
		}
	}
}
