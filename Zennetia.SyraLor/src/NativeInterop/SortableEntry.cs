/*
 * Holds a key, an integer rank and a value, and orders entries by their values alone.
 */
using System;

namespace NativeInterop
{
	internal struct SortableEntry<TKey, TValue> : IComparable<SortableEntry<TKey, TValue>> where TValue : IComparable<TValue>
	{
		public TKey Key;
		public int Rank;
		public TValue Value;

		public int CompareTo(SortableEntry<TKey, TValue> other)
		{
			// Key and Rank are ignored here, so entries with equal values compare as zero.
			return Value.CompareTo(other.Value);
		}
	}
}
