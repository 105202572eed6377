/*
 * List helpers for joining items into text, copying, removing and appending ranges, testing
 * membership, sorting in place and running an action per item. ToStringList relies on the
 * StringBuilder RemoveLast extension to drop its trailing separator. The range and membership
 * helpers match items through IndexOf, Contains and Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalnetec.Library.Extensions
{
    public static class ZalnetecCollectionExtensions
    {
        /// <summary>
        /// Each item is followed by the separator, so {1,2,3} gives "1;2;3" once the last separator
        /// is dropped; an empty list gives an empty string.
        /// </summary>
        public static string ToStringList<T>(this IEnumerable<T> list, char separator = ';')
        {
            var stringBuilder = new StringBuilder();
            foreach (T item in list)
            {
                stringBuilder.Append(item.ToString());
                stringBuilder.Append(separator);
            }
            if (stringBuilder.Length > 0)
            {
                stringBuilder.RemoveLast();
            }
            return stringBuilder.ToString();
        }

        public static void RemoveLast<T>(this IList<T> list) where T : class
        {
            if (list.Count > 0)
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        /// <summary>
        /// Only the first occurrence of each item in range is removed.
        /// </summary>
        public static void RemoveRange<T>(this IList<T> list, IReadOnlyCollection<T> range) where T : class
        {
            foreach (var item in range)
            {
                list.Remove(item);
            }
        }

        public static IReadOnlyCollection<T> GetRange<T>(this IList<T> list, T first, T last) where T : class
        {
            var range = new List<T>();
            // Both ends are inclusive, so first at index 2 and last at index 4 gives items 2, 3
            // and 4. If first comes after last, the range is empty.
            for (var i = list.IndexOf(first); i <= list.IndexOf(last); i++)
            {
                range.Add(list[i]);
            }
            return range;
        }

        public static IReadOnlyCollection<T> GetRangeInCycle<T>(this IList<T> list, int first, int last, bool includeLast = true)
        {
            if (last >= list.Count)
            {
                throw new ArgumentException("The provided last index is greater than the number of items in the list");
            }

            var range = new List<T>();

            int i;
            // Walks forward and wraps to index 0 after the end. In a list of 6, first 4 and last 1
            // give 4, 5, 0, and then 1 if includeLast is true. If first equals last, only that
            // item is returned, or nothing without includeLast.
            for (i = first; i != last; i = (i + 1) % list.Count)
            {
                range.Add(list[i]);
            }
            if(includeLast)
            {
                range.Add(list[i]);
            }

            return range;
        }

        public static IReadOnlyCollection<T> GetRange<T>(this IList<T> list, int first, int last) where T : class
        {
            List<T> range = new List<T>();
            for (int i = first; i <= last; i++)
            {
                range.Add(list[i]);
            }
            return range;
        }

        public static void AddRange<T>(this IList<T> list, IReadOnlyCollection<T> range)
        {
            // A List<T> uses its own AddRange; any other IList gets the items one at a time.
            var listObject = list as List<T>;
            if (listObject != null)
            {
                listObject.AddRange(range);
            }
            else
            {
                range.ToList().ForEach(x => list.Add(x));
            }
        }
        
        public static void AddRange<T>(this ICollection<T> collection, IReadOnlyCollection<T> list)
        {
            foreach (var item in list)
            {
                collection.Add(item);
            }
        }

        public static bool ContainsAny<T>(this IList<T> list, IReadOnlyCollection<T> candidates) where T : class
        {
            foreach (var candidate in candidates)
            {
                if (list.Contains(candidate))
                {
                    return true;
                }
            }
            return false;
        }

        public static void BubbleSort<T>(this IList<T> list) where T : IComparable
        {
            // After each outer pass the largest remaining item sits at index j, so each inner pass
            // is one step shorter.
            for (int j = list.Count - 1; j >= 0; j--)
            {
                for (int i = 1; i <= j; i++)
                {
                    T firstItem = list[i - 1];
                    T secondItem = list[i];
                    if (firstItem.CompareTo(secondItem) > 0)
                    {
                        // Swaps the pair by removing firstItem and reinserting it at i, one place
                        // after secondItem.
                        list.Remove(firstItem);
                        list.Insert(i, firstItem);
                    }
                }
            }
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
