/*
 * Fills in this logger's category on any entry that has none, keeping an existing one, then hands
 * the entry to the parent.
 */
using Zennetia.SyraLor.Diagnostics;

namespace NativeInterop
{
	internal class CategoryLogger : AbstractLogger
	{
		private ILogger _parent;
		private string _category;

		internal CategoryLogger(string category, ILogger parent)
		{
			_parent = parent;
			_category = category;
		}

		public override void WriteEntry(LogEntry entry)
		{
			if (entry.Category == null) entry.Category = _category;
			_parent.WriteEntry(entry);
		}

	}
}
