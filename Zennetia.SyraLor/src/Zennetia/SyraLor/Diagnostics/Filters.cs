/*
 * Each of the three decorators passes an entry on to its parent only when a test holds. The tests
 * are a substring of the request string, a shared bit with a log-type mask, or a caller's
 * predicate.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Diagnostics
{
	[Unobfuscated]
	internal class RequestSubstringFilter : AbstractLogger
	{
		private ILogger _parent;
		private string _filter;

		internal RequestSubstringFilter(string filter, ILogger parent)
		{
			_parent = parent;
			_filter = filter;
		}

		public override void WriteEntry(LogEntry entry)
		{
			// Entries are dropped when the filter is null or the entry has no request string;
			// IndexOf(string) matches by the current culture.
			if (_filter != null && entry.RequestString != null && entry.RequestString.IndexOf(_filter) >= 0)
			{
				_parent.WriteEntry(entry);
			}
		}
	}

	[Unobfuscated]
	internal class LogTypeFilter : AbstractLogger
	{
		private ILogger _parent;

		internal LogTypeFilter(LogType filter, ILogger parent)
		{
			_parent = parent;
			Filter = filter;
		}

		/// <summary>
		/// Filter has a setter, so the mask can change after construction; a mask of zero drops
		/// every entry.
		/// </summary>
		internal LogType Filter { get; set; }

		public override void WriteEntry(LogEntry entry)
		{
			if ((entry.LogType & Filter) != 0)
			{
				_parent.WriteEntry(entry);
			}
		}
	}

	[Unobfuscated]
	internal class PredicateFilter : AbstractLogger
	{
		private ILogger _parent;
		private Predicate<LogEntry> _predicate;

		internal PredicateFilter(Predicate<LogEntry> predicate, ILogger parent)
		{
			_parent = parent;
			_predicate = predicate;
		}

		public override void WriteEntry(LogEntry entry)
		{
			if (_predicate(entry))
			{
				_parent.WriteEntry(entry);
			}
		}
	}
}
