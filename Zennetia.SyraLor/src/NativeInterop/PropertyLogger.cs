using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;

namespace NativeInterop
{
	/// <summary>
	/// Implementation of ILogger which assigns a set of named
	/// properties to each entry
	/// </summary>
	internal class PropertyLogger : AbstractLogger
	{
		private readonly List<Pair<string, object>> _properties;
		private readonly AbstractLogger _parent;

		public PropertyLogger(List<Pair<string, object>> properties, AbstractLogger parent)
		{
			_properties = properties;
			_parent = parent;
		}

		/// <summary>
		/// A null list leaves the entry's properties as they are; otherwise the shared list is set
		/// on the entry itself.
		/// </summary>
		public override void WriteEntry(LogEntry entry)
		{
			if (_properties != null)
				entry.NamedProperties = _properties;
			_parent.WriteEntry(entry);
		}
	}
}
