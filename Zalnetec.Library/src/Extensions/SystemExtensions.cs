using System;

namespace Zalnetec.Library.Extensions
{
    public static class SystemExtensions
    {
        /// <summary>
        /// Konvertiert einen boolschen Wert in einen Int: 1/0
        /// </summary>
        public static int ToInt(this bool value)
        {
            if (value)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Liefert true, wenn der double-Wert eine Zahl ist.
        /// </summary>
        /// <param name="value">Untersuchter Double-Wert.</param>
        /// <returns>True, wenn es sich um eine Zahl handelt.</returns>
        public static bool IsNumber(this double value)
        {
            // IsInfinity covers both positive and negative infinity.
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Liefert den Wert des Double oder den Standardwert zurück, wenn der Double-Wert keine Zahl ist.
        /// </summary>
        /// <param name="value">Untersuchter Wert.</param>
        /// <param name="defaultValue">Standardwert, wenn der Wert des Parameters keine Zahl ist.</param>
        /// <returns>Wert</returns>
        public static double GetValueOrDefault(this double value, double defaultValue = 0)
        {
            // Only NaN is replaced; infinities are returned unchanged, unlike the check in
            // IsNumber.
            if (double.IsNaN(value))
            {
                return defaultValue;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Konvertiert einen einbasierten Wert in einen nullbasierten
        /// </summary>
        public static int ToZeroBase(this int index)
        {
            // No range check: 0 gives -1.
            return index - 1;
        }

        /// <summary>
        /// Berechnet die orginale Damerau-Levensthein-Metrik (ohne Limits oder Optimierung) zwischen zwei Strings
        /// </summary>
        /// <param name="string1">Erster Wert</param>
        /// <param name="string2">Zweiter Wert</param>
        /// <returns>Anzahl von Transformationen bis die Werte identisch sind</returns>
        public static int DamerauLevenshteinDistance(this string string1, string string2)
        {
            // Null and empty are treated alike; the distance is then the other string's length.
            if (string.IsNullOrEmpty(string1))
            {
                if (!string.IsNullOrEmpty(string2))
                {
                    return string2.Length;
                }

                return 0;
            }

            if (string.IsNullOrEmpty(string2))
            {
                if (!string.IsNullOrEmpty(string1))
                {
                    return string1.Length;
                }

                return 0;
            }

            int length1 = string1.Length;
            int length2 = string2.Length;
            // matrix[i, j] is the distance between the first i characters of string1 and the first
            // j of string2. Memory grows with the product of both lengths.
            var matrix = new int[length1 + 1, length2 + 1];

            // init matrix
            for (int i = 0; i <= matrix.GetUpperBound(0); i++)
            {
                // The distance from a prefix to the empty string is its length.
                matrix[i, 0] = i;
            }
            for (int i = 0; i <= matrix.GetUpperBound(1); i++)
            {
                matrix[0, i] = i;
            }

            // calculate the deletion, insertion and substitution differences
            for (int i = 1; i <= matrix.GetUpperBound(0); i++)
            {
                for (int j = 1; j <= matrix.GetUpperBound(1); j++)
                {
                    int cost;

                    cost = (string1[i - 1] == string2[j - 1]) ? 0 : 1;
                    int deletionDifference = matrix[i - 1, j] + 1;
                    int insertionDifference = matrix[i, j - 1] + 1;
                    int substitutionDifference = matrix[i - 1, j - 1] + cost;

                    matrix[i, j] = Math.Min(deletionDifference, Math.Min(insertionDifference, substitutionDifference));

                    // transposition
                    if (i > 1 && j > 1 && string1[i - 1] == string2[j - 2] && string1[i - 2] == string2[j - 1])
                    {
                        // An adjacent swap costs one edit: "ab" to "ba" gives 1, not 2.
                        matrix[i, j] = Math.Min(matrix[i, j], matrix[i - 2, j - 2] + cost);
                    }
                }
            }

            // left bottom cell has result
            return matrix[matrix.GetUpperBound(0), matrix.GetUpperBound(1)];
        }

        /// <summary>
        /// Liefert die zwischen 0.0 und 1.0 liegende Ähnlichkeit mit Hilfe einer modifizierten
        /// Levenshtein-Bewertung.
        /// </summary>
        /// <param name="string1">Erster Wert</param>
        /// <param name="string2">Zweiter Wert</param>
        /// <returns>Ähnlichkeit zwischen 0.0 (nichts) und 1.0 (identisch)</returns>
        public static double DamerauLevenshteinSimilarity(this string string1, string string2)
        {
            // Null throws here, unlike in DamerauLevenshteinDistance. Two empty strings give 1.0.
            // "kitten" and "sitting" have distance 3 and max 7, giving about 0.571.
            int max = Math.Max(string1.Length, string2.Length);
            if (max == 0)
            {
                return 1.0;
            }
            int dist = DamerauLevenshteinDistance(string1, string2);
            return 1.0 - ((double)dist / max);
        }
    }
}
