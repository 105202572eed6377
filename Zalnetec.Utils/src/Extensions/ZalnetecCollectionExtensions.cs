/*
 * Small helpers over lists and sequences: joining items into a string with a separator, copying
 * inclusive ranges chosen by element, by index or by wrapping past the end, adding and removing
 * several items, testing for any shared item, an in-place bubble sort and an eager ForEach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalnetec.Utils.Extensions
{
    public static class ZalnetecCollectionExtensions
    {
        /// <summary>
        /// Appends each item's ToString and a separator, then drops the last separator, so [1, 2,
        /// 3] becomes "1;2;3". A null item throws when ToString is called on it.
        /// </summary>
        public static string ToStringList<T>(this IEnumerable<T> list, char separator = ';')
        {
            var resultStringBuilder = new StringBuilder();

            foreach (var obj in list)
            {
                resultStringBuilder.Append(obj.ToString());
                resultStringBuilder.Append(separator);
            }

            // An empty sequence leaves the builder empty and skips the removal, which gives an
            // empty string.
            if (resultStringBuilder.Length > 0)
            {
                // Drops the trailing separator through the StringBuilder RemoveLast of
                // SystemTextExtensions, not the IList one below.
                resultStringBuilder.RemoveLast();
            }

            return resultStringBuilder.ToString();
        }

        public static void RemoveLast<T>(this IList<T> list)
            where T : class
        {
            if (list.Count > 0)
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        /// <summary>
        /// Each item removes only its first equal occurrence. Items that are not in the list are
        /// ignored.
        /// </summary>
        public static void RemoveRange<T>(this IList<T> list, IReadOnlyCollection<T> range)
            where T : class
        {
            foreach (T item in range)
            {
                list.Remove(item);
            }
        }

        /// <summary>
        /// Both bounds are found with IndexOf, so the first equal occurrence counts and first must
        /// be present. When last comes before first, or is missing, the result is empty.
        /// </summary>
        public static IReadOnlyCollection<T> GetRange<T>(this IList<T> list, T first, T last)
            where T : class
        {
            var result = new List<T>();

            for (int i = list.IndexOf(first); i <= list.IndexOf(last); i++)
            {
                result.Add(list[i]);
            }

            return result;
        }

        /// <summary>
        /// Steps forward from first and wraps to index 0 after the end. With five items, first 3
        /// and last 1 give indices 3, 4, 0, 1, or 3, 4, 0 without includeLast. Equal first and last
        /// give that one item, or nothing.
        /// </summary>
        public static IReadOnlyCollection<T> GetRangeInCycle<T>(this IList<T> list, int first, int last, bool includeLast = true)
        {
            if (last >= list.Count)
            {
                throw new ArgumentException("The provided last index is greater than the number of items in the list");
            }

            var result = new List<T>();
            int i = first;

            while (i != last)
            {
                result.Add(list[i]);
                i = (i+1) % list.Count;
            }

            if (includeLast) result.Add(list[i]);

            return result;
        }

        public static IReadOnlyCollection<T> GetRange<T>(this IList<T> list, int first, int last)
            where T : class
        {
            var result = new List<T>();

            // Both indices are inclusive. A first greater than last gives an empty result.
            for (int i = first; i <= last; i++)
            {
                result.Add(list[i]);
            }

            return result;
        }

        public static void AddRange<T>(this IList<T> list, IReadOnlyCollection<T> range)
        {
            // A List<T> takes the whole range in one call. Any other IList gets the items added
            // one at a time.
            if (list is List<T> existing)
            {
                existing.AddRange(range);
            }
            else
            {
                range.ToList().ForEach(x => list.Add(x));
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IReadOnlyCollection<T> list)
        {
            foreach (T item in list)
            {
                collection.Add(item);
            }
        }
        
        public static bool ContainsAny<T>(this IList<T> list, IReadOnlyCollection<T> candidates)
             where T : class
        {
            foreach (T candidate in candidates)
            {
                if (list.Contains(candidate))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Each outer pass moves the largest remaining item up to position outerLoop. Only strictly
        /// greater neighbours are exchanged, so equal items keep their order.
        /// </summary>
        public static void BubbleSort<T>(this IList<T> list) where T: IComparable
        {
            for (int outerLoop = list.Count - 1; outerLoop >= 0; outerLoop--)
            {
                for (int innerLoop = 1; innerLoop <= outerLoop; innerLoop++)
                {
                    var item1 = list[innerLoop - 1];
                    var item2 = list[innerLoop];
                    if (item1.CompareTo(item2) > 0)
                    {
                        // Removing item1 shifts item2 down to innerLoop - 1, so inserting item1
                        // again at innerLoop completes the swap.
                        list.Remove(item1);
                        list.Insert(innerLoop, item1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Führt die angegebene Aktion für jedes Element der Enumeratorquelle aus.
        /// </summary>
        /// <typeparam name="T">Typ des Elements in der Enumerationsquelle.</typeparam>
        /// <param name="source">Enumerationsquelle.</param>
        /// <param name="action">Aktion, die für jedes Element von <paramref name="source"/> ausgeführt werden soll.</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action.Invoke(item);
            }
        }
    }
}
