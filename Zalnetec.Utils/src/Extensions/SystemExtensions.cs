/*
 * Small conversions on bool, int and double, plus an edit distance between two strings and a 0 to
 * 1 similarity derived from it. DamerauLevenshteinSimilarity calls DamerauLevenshteinDistance and
 * scales the result by the length of the longer string.
 */
using System;
using System.Linq;

namespace Zalnetec.Utils.Extensions
{
    public static class SystemExtensions
    {
        public static int ToInt(this bool value)
        {
            return value ? 1 : 0;
        }

        public static bool IsNumber(this double value)
        {
            // True only for finite values; NaN and both infinities give false.
            return (!double.IsNaN(value) && !double.IsInfinity(value));
        }

        public static double GetValueOrDefault(this double value, double defaultValue = 0)
        {
            // Only NaN is replaced; infinities are returned unchanged.
            if (double.IsNaN(value))
            {
                return defaultValue;
            }
            return value;
        }

        public static int ToZeroBase(this int index)
        {
            // Turns a one-based index into a zero-based one: 1 gives 0, and 0 gives -1 with no
            // check.
            return index - 1;
        }

        public static bool ToBool(this int value)
        {
            // Only positive values are true; zero and negatives give false.
            return value > 0;
        }

        /// <summary>
        /// A null or empty string counts as empty, so the distance is the other string's length, or
        /// 0 when both are empty.
        /// </summary>
        public static int DamerauLevenshteinDistance(this string string1, string string2)
        {
            if (string.IsNullOrEmpty(string1))
            {
                if (!string.IsNullOrEmpty(string2))
                    return string2.Length;

                return 0;
            }

            if (string.IsNullOrEmpty(string2))
            {
                if (!string.IsNullOrEmpty(string1))
                    return string1.Length;

                return 0;
            }

            int length1 = string1.Length;
            int length2 = string2.Length;

            // matrix[i, j] holds the distance between the first i characters of string1 and the
            // first j of string2; this uses O(n·m) memory.
            var matrix = new int[length1 + 1, length2 + 1];

            int cost;

            // The first column and first row hold the cost of deleting or inserting every
            // character so far.
            for (int i = 0; i <= matrix.GetUpperBound(0); i += 1)
            {
                matrix[i, 0] = i;
            }

            for (int i = 0; i <= matrix.GetUpperBound(1); i += 1)
            {
                matrix[0, i] = i;
            }

            for (int i = 1; i <= matrix.GetUpperBound(0); i += 1)
            {
                for (int j = 1; j <= matrix.GetUpperBound(1); j += 1)
                {
                    if (string1[i - 1] == string2[j - 1])
                        cost = 0;
                    else
                        cost = 1;

                    int del = matrix[i - 1, j] + 1;
                    int ins = matrix[i, j - 1] + 1;
                    int sub = matrix[i - 1, j - 1] + cost;

                    matrix[i, j] = Math.Min(del, Math.Min(ins, sub));

                    // An adjacent swap of two characters counts as one edit, taken from the cell
                    // two steps back: "ab" to "ba" gives 1 instead of 2.
                    if (i > 1 && j > 1 && string1[i - 1] == string2[j - 2] && string1[i - 2] == string2[j - 1])
                    {
                        matrix[i, j] = Math.Min(matrix[i, j], matrix[i - 2, j - 2] + cost);
                    }

                }
            }

            return matrix[matrix.GetUpperBound(0), matrix.GetUpperBound(1)];
        }

        public static double DamerauLevenshteinSimilarity(this string string1, string string2)
        {
            // Both strings empty gives 1. Otherwise the result is 1 minus the distance over the
            // longer length, so "ab" and "ba" give 1 - 1/2 = 0.5.
            int maxLength = Math.Max(string1.Length, string2.Length);

            if (maxLength == 0)
            {
                return 1d;
            }

            int dist = DamerauLevenshteinDistance(string1, string2);

            return 1d - ((double)dist / maxLength);
        }
    }
}
