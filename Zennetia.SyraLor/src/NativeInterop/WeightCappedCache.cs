using System;
using System.Collections.Generic;

namespace NativeInterop
{
	/// <summary>
	/// A cache whose entries live at most maximumAge, and whose total weight is capped: adding
	/// past the cap drops the oldest entries that are at least minimumAge old. The clock is given,
	/// so that ages can be tested.
	/// </summary>
	internal class WeightCappedCache<TKey, TValue>
	{
		class Entry
		{
			public TKey Key;
			public TValue Value;
			public DateTime Added;
			public int Weight;
		}

		readonly TimeSpan minimumAge;
		readonly TimeSpan maximumAge;
		readonly int maximumWeight;
		readonly BinaryOperation<int, TKey, TValue> weigh;
		readonly Func<DateTime> clock;
		readonly Dictionary<TKey, LinkedListNode<Entry>> lookup = new Dictionary<TKey, LinkedListNode<Entry>>();
		readonly LinkedList<Entry> byAge = new LinkedList<Entry>();
		int totalWeight;

		public WeightCappedCache(TimeSpan minimumAge, TimeSpan maximumAge, int maximumWeight,
			BinaryOperation<int, TKey, TValue> weigh, Func<DateTime> clock)
		{
			this.minimumAge = minimumAge;
			this.maximumAge = maximumAge;
			this.maximumWeight = maximumWeight;
			this.weigh = weigh;
			this.clock = clock;
		}

		public void Add(TKey key, TValue value)
		{
			Remove(key);
			var entry = new Entry { Key = key, Value = value, Added = clock(), Weight = weigh(key, value) };
			lookup[key] = byAge.AddLast(entry);
			totalWeight += entry.Weight;
			DropExpired();
			var now = clock();
			while (totalWeight > maximumWeight && byAge.First != null && now - byAge.First.Value.Added >= minimumAge)
				RemoveNode(byAge.First);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			DropExpired();
			LinkedListNode<Entry> node;
			if (lookup.TryGetValue(key, out node))
			{
				value = node.Value.Value;
				return true;
			}
			value = default(TValue);
			return false;
		}

		public bool Remove(TKey key)
		{
			LinkedListNode<Entry> node;
			if (!lookup.TryGetValue(key, out node)) return false;
			RemoveNode(node);
			return true;
		}

		/// <summary>
		/// Drops the oldest entry and returns its value; the default value when empty.
		/// </summary>
		public TValue RemoveOldest()
		{
			if (byAge.First == null) return default(TValue);
			var value = byAge.First.Value.Value;
			RemoveNode(byAge.First);
			return value;
		}

		void DropExpired()
		{
			var now = clock();
			while (byAge.First != null && now - byAge.First.Value.Added > maximumAge)
				RemoveNode(byAge.First);
		}

		void RemoveNode(LinkedListNode<Entry> node)
		{
			lookup.Remove(node.Value.Key);
			byAge.Remove(node);
			totalWeight -= node.Value.Weight;
		}
	}
}
