using System;
using System.Text;
using System.Collections;
using System.ComponentModel;

namespace Zalnetec.Library.Data
{
    /// <summary>
    /// Helper für einen Vergleich, bei denen num bei Strings auch '1' vor '2' einsortiert, 
    /// obwohl neben den Zahlen auch Buchstaben da stehen (normalerweise würde die Zahl nach dem Buchstaben kommen.
    /// </summary>
    public class AlphanumComparator : IComparer
    {
        public AlphanumComparator()
        {
            SortDirection = ListSortDirection.Ascending;
        }
        private enum ChunkType { Alphanumeric, Numeric };
        /// <summary>
        /// True when ch is of the same kind, digit or non-digit, as otherCh, the first character of
        /// the current chunk.
        /// </summary>
        private bool InChunk(char ch, char otherCh)
        {
            ChunkType type = ChunkType.Alphanumeric;

            if (char.IsDigit(otherCh))
            {
                type = ChunkType.Numeric;
            }

            if ((type == ChunkType.Alphanumeric && char.IsDigit(ch))
                || (type == ChunkType.Numeric && !char.IsDigit(ch)))
            {
                return false;
            }

            return true;
        }

        public ListSortDirection SortDirection { get; set; }

        public int Compare(object x, object y)
        {
            // A null on either side compares as equal to anything.
            if (x == null || y == null)
            {
                return 0;
            }

            string s1 = x.ToString();
            string s2 = y.ToString();
            int length1 = s1.Length;
            int length2 = s2.Length;

            int marker1 = 0;
            int marker2 = 0;

            // Walk through two the strings with two markers.
            while (marker1 < length1 || marker2 < length2)
            {
                // The string that runs out of chunks first sorts before the other. This return
                // honours SortDirection as well.
                if (marker1 >= length1)
                {
                    // s1 is shorter
                    return SortDirection == ListSortDirection.Descending ? 1 : -1;
                }

                if (marker2 >= length2)
                {
                    // s2 is shorter
                    return SortDirection == ListSortDirection.Descending ? -1 : 1;
                }

                // Walk through one chunk on each string
                char ch1 = s1[marker1];

                StringBuilder space1 = new StringBuilder();

                // A chunk is a maximal run of digits or of non-digits: "file12b" gives "file",
                // "12", "b".
                while (marker1 < length1 && (space1.Length == 0 || InChunk(ch1, space1[0])))
                {
                    space1.Append(ch1);
                    marker1++;

                    if (marker1 < length1)
                    {
                        ch1 = s1[marker1];
                    }
                }

                char ch2 = s2[marker2];

                StringBuilder space2 = new StringBuilder();

                while (marker2 < length2 && (space2.Length == 0 || InChunk(ch2, space2[0])))
                {
                    space2.Append(ch2);
                    marker2++;

                    if (marker2 < length2)
                    {
                        ch2 = s2[marker2];
                    }
                }

                // If both chunks contain numeric characters, sort them numerically
                int result = 0;
                if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
                {
                    // Numeric chunks compare as integers, so "file2" sorts before "file10", and
                    // "007" equals "7". Digit runs of any length are supported.
                    string thisNumericChunk = space1.ToString().TrimStart('0');
                    string otherNumericChunk = space2.ToString().TrimStart('0');

                    if (thisNumericChunk.Length != otherNumericChunk.Length)
                    {
                        result = thisNumericChunk.Length < otherNumericChunk.Length ? -1 : 1;
                    }
                    else
                    {
                        result = Math.Sign(string.CompareOrdinal(thisNumericChunk, otherNumericChunk));
                    }
                }
                else
                {
                    // string.CompareTo compares with the current culture.
                    result = space1.ToString().CompareTo(space2.ToString());
                }

                if (result != 0)
                {
                    if (SortDirection == ListSortDirection.Descending)
                    {
                        result *= -1;
                    }

                    return result;
                }
            }

            return 0;
        }
    }
}
