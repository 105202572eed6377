/*
 * Sorts strings naturally. Each string has its spaces removed and is split into alternating text
 * and digit runs, and the first run that differs decides the order, compared as numbers when both
 * runs are whole numbers. Split results are cached per string and reused across comparisons until
 * Dispose clears them.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace zalnetec.awm.Data
{
    public class NaturalSortComparer<T> : IComparer<String>, IDisposable
    {
        private bool isAscending;
        private Dictionary<String, String[]> table = new Dictionary<string, string[]>();
        public NaturalSortComparer(bool inAscendingOrder = true)
        {
            this.isAscending = inAscendingOrder;
        }

        int IComparer<string>.Compare(string x, string y)
        {
            if (x == y)
                return 0;

            string[] x1, y1;
            if (!table.TryGetValue(x, out x1))
            {
                // The capturing group keeps the digit runs in the result, so "a10" splits into
                // "a", "10" and an empty trailing part. Only the first comparison involving a
                // given string pays for the split.
                x1 = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
                table.Add(x, x1);
            }
            if (!table.TryGetValue(y, out y1))
            {
                y1 = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
                table.Add(y, y1);
            }

            int returnVal;

            // Example: "a9" against "a10" first differs at "9" versus "10", which compare as 9 <
            // 10, giving -1, so "a9" comes first.
            for (int i = 0; i < x1.Length && i < y1.Length; i++)
            {
                if (x1[i] != y1[i])
                {
                    returnVal = PartCompare(x1[i], y1[i]);
                    if (!isAscending)
                        return -returnVal;
                    else
                        return returnVal;
                }
            }
            // When all shared parts match, the string with fewer parts is ranked after the other.
            if (y1.Length > x1.Length)
            {
                returnVal = 1;
            }
            else if (x1.Length > y1.Length)
            {
                returnVal = -1;
            }
            else
            {
                returnVal = 0;
            }
            if (!isAscending)
                return -returnVal;
            else
                return returnVal;
        }

        private static int PartCompare(string left, string right)
        {
            int x, y;
            // Runs that are not whole numbers, including digit runs too long for an int, fall back
            // to culture-aware string comparison.
            if (!int.TryParse(left, out x))
                return left.CompareTo(right);

            if (!int.TryParse(right, out y))
                return left.CompareTo(right);

            return x.CompareTo(y);
        }

        /// <summary>
        /// Compare relies on the cache, so it must not be used after Dispose.
        /// </summary>
        public void Dispose()
        {
            table.Clear();
            table = null;
        }
    }
}
