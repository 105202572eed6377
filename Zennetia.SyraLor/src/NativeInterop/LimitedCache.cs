using System.Collections.Generic;

namespace NativeInterop
{
	/// <summary>
	/// A lookup from key to value in which storing a key again replaces its value.
	/// </summary>
	internal class LimitedCache<TKey, TValue>
	{
		readonly Dictionary<TKey, TValue> entries = new Dictionary<TKey, TValue>();

		public void Set(TKey key, TValue value)
		{
			entries[key] = value;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return entries.TryGetValue(key, out value);
		}

		public bool Remove(TKey key)
		{
			return entries.Remove(key);
		}
	}
}
