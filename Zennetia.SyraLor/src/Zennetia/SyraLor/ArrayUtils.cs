using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Array and sequence helpers used throughout the SDK. Methods that build a new collection
    /// return arrays; Skip and Take return lazy sequences.
    /// </summary>
    public static class ArrayUtils
    {
        public static TOut[] ConvertAll<TIn, TOut>(IEnumerable<TIn> items, Function<TOut, TIn> converter)
        {
            var result = new List<TOut>();
            foreach (var item in items)
                result.Add(converter(item));
            return result.ToArray();
        }

        public static T[] FindAll<T>(this IEnumerable<T> items, Predicate<T> match)
        {
            var result = new List<T>();
            foreach (var item in items)
                if (match(item))
                    result.Add(item);
            return result.ToArray();
        }

        public static T Find<T>(IEnumerable<T> items, Predicate<T> match)
        {
            foreach (var item in items)
                if (match(item))
                    return item;
            return default(T);
        }

        public static int FindIndex<T>(IEnumerable<T> items, Predicate<T> match)
        {
            int index = 0;
            foreach (var item in items)
            {
                if (match(item))
                    return index;
                index++;
            }
            return -1;
        }

        public static bool IsNullOrEmpty<T>(ICollection<T> items)
        {
            return items == null || items.Count == 0;
        }

        public static bool IsNullOrEmpty<T>(this T[] items)
        {
            return items == null || items.Length == 0;
        }

        public static bool IsNullOrEmpty(Array items)
        {
            return items == null || items.Length == 0;
        }

        public static bool Contains<T>(IEnumerable<T> items, T value)
        {
            var comparer = EqualityComparer<T>.Default;
            foreach (var item in items)
                if (comparer.Equals(item, value))
                    return true;
            return false;
        }

        /// <summary>
        /// The items of <paramref name="first"/> followed by those of <paramref name="second"/>,
        /// as a new array (a null array counts as empty).
        /// </summary>
        public static T[] Concat<T>(this T[] first, T[] second)
        {
            if (first == null)
                first = new T[0];
            if (second == null)
                second = new T[0];
            var result = new T[first.Length + second.Length];
            Array.Copy(first, result, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }

        public static T[] Concat<T>(params IEnumerable<T>[] sequences)
        {
            var result = new List<T>();
            foreach (var sequence in sequences)
                if (sequence != null)
                    result.AddRange(sequence);
            return result.ToArray();
        }

        public static bool Any<T>(IEnumerable<T> items, Predicate<T> match)
        {
            foreach (var item in items)
                if (match(item))
                    return true;
            return false;
        }

        public static bool Exists<T>(this IEnumerable<T> items, Predicate<T> match)
        {
            return Any(items, match);
        }

        public static bool All<T>(IEnumerable<T> items, Predicate<T> match)
        {
            foreach (var item in items)
                if (!match(item))
                    return false;
            return true;
        }

        public static int Count<T>(IEnumerable<T> items, Predicate<T> match)
        {
            int count = 0;
            foreach (var item in items)
                if (match(item))
                    count++;
            return count;
        }

        public static T[] ToArray<T>(IEnumerable<T> items)
        {
            return new List<T>(items).ToArray();
        }

        public static T[] Cast<T>(IEnumerable items)
        {
            var result = new List<T>();
            foreach (var item in items)
                result.Add((T)item);
            return result.ToArray();
        }

        public static T[] OfType<T>(IEnumerable items)
        {
            var result = new List<T>();
            foreach (var item in items)
                if (item is T)
                    result.Add((T)item);
            return result.ToArray();
        }

        public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// The smallest value of <paramref name="selector"/> over the items; the sequence must not
        /// be empty.
        /// </summary>
        public static TResult Min<T, TResult>(IEnumerable<T> items, Func<T, TResult> selector)
        {
            return Extreme(items, selector, -1);
        }

        public static TResult Max<T, TResult>(IEnumerable<T> items, Func<T, TResult> selector)
        {
            return Extreme(items, selector, 1);
        }

        private static TResult Extreme<T, TResult>(IEnumerable<T> items, Func<T, TResult> selector, int sign)
        {
            var comparer = Comparer<TResult>.Default;
            bool first = true;
            TResult best = default(TResult);
            foreach (var item in items)
            {
                var value = selector(item);
                if (first || comparer.Compare(value, best) * sign > 0)
                    best = value;
                first = false;
            }
            if (first)
                throw new InvalidOperationException("Sequence contains no elements");
            return best;
        }

        public static T Aggregate<T>(IEnumerable<T> items, Func<T, T, T> func)
        {
            return items.Aggregate(func);
        }

        public static IEnumerable<T> Skip<T>(IEnumerable<T> items, int count)
        {
            return Enumerable.Skip(items, count);
        }

        public static IEnumerable<T> Take<T>(IEnumerable<T> items, int count)
        {
            return Enumerable.Take(items, count);
        }

        public static T[] Distinct<T>(IEnumerable<T> items)
        {
            return Enumerable.Distinct(items).ToArray();
        }

        /// <summary>
        /// Both null, or the same length with equal items in the same order.
        /// </summary>
        public static bool AreEqual<T>(IList<T> first, IList<T> second)
        {
            if (first == null || second == null)
                return first == null && second == null;
            if (first.Count != second.Count)
                return false;
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < first.Count; i++)
                if (!comparer.Equals(first[i], second[i]))
                    return false;
            return true;
        }

        public static bool Equals<T>(IList<T> first, IList<T> second)
        {
            return AreEqual(first, second);
        }

        public static T[] SubArray<T>(this T[] array, int start, int length)
        {
            var result = new T[length];
            Array.Copy(array, start, result, 0, length);
            return result;
        }

        /// <summary>
        /// The items in ascending order of <paramref name="key"/>, each as an entry with
        /// Key = the item, Value = its key and Rank = its index in <paramref name="items"/>;
        /// equal keys keep their order.
        /// </summary>
        internal static NativeInterop.SortableEntry<T, TKey>[] SortBy<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
            where TKey : IComparable<TKey>
        {
            var entries = new List<NativeInterop.SortableEntry<T, TKey>>();
            int rank = 0;
            foreach (var item in items)
                entries.Add(new NativeInterop.SortableEntry<T, TKey> { Key = item, Rank = rank++, Value = key(item) });
            // OrderBy is stable, so entries with equal keys stay in input order.
            return entries.OrderBy(e => e.Value).ToArray();
        }

        public static T LastOrNull<T>(IList<T> items) where T : class
        {
            return items == null || items.Count == 0 ? null : items[items.Count - 1];
        }

        public static T FirstOrNull<T>(IList<T> items) where T : class
        {
            return items == null || items.Count == 0 ? null : items[0];
        }

        public static T First<T>(IEnumerable<T> items)
        {
            return Enumerable.First(items);
        }

        public static bool Intersects<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            var set = new HashSet<T>(first);
            foreach (var item in second)
                if (set.Contains(item))
                    return true;
            return false;
        }

        public static T[] Append<T>(T[] array, T item)
        {
            var result = new T[array == null ? 1 : array.Length + 1];
            if (array != null)
                Array.Copy(array, result, array.Length);
            result[result.Length - 1] = item;
            return result;
        }

        /// <summary>
        /// A new array with <paramref name="item"/> in front of <paramref name="array"/>.
        /// </summary>
        public static T[] Insert<T>(T item, T[] array)
        {
            return Concat(new[] { item }, array);
        }

        public static T[] Reverse<T>(T[] array)
        {
            var result = (T[])array.Clone();
            Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Keeps the first item of every key, in order.
        /// </summary>
        public static T[] RemoveDuplicates<T, TKey>(IEnumerable<T> items, Function<TKey, T> key)
        {
            var seen = new HashSet<TKey>();
            var result = new List<T>();
            foreach (var item in items)
                if (seen.Add(key(item)))
                    result.Add(item);
            return result.ToArray();
        }

        /// <summary>
        /// Removes every item that matches from the list.
        /// </summary>
        public static int Remove<T>(List<T> items, Predicate<T> match)
        {
            return items.RemoveAll(match);
        }

        /// <summary>
        /// Calls <paramref name="converter"/> with each index of <paramref name="items"/> and
        /// returns the results in index order.
        /// </summary>
        public static TOut[] ForeachIndexIn<T, TOut>(IList<T> items, Function<TOut, uint> converter)
        {
            var result = new TOut[items.Count];
            for (uint i = 0; i < items.Count; i++)
                result[i] = converter(i);
            return result;
        }
    }
}
