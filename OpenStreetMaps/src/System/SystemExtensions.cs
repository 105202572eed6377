using System.Globalization;

namespace OpenStreetMaps.System
{
    internal static class SystemExtensions
    {
        /// <summary>
        /// Commas become dots and the text is parsed with the invariant culture, so "52,5" and
        /// "52.5" both give 52.5 whatever the thread culture.
        /// </summary>
        public static double ToDouble(this string text)
        {
            return double.Parse(text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static int ToInt(this string text)
        {
            return int.Parse(text);
        }

        public static long ToLong(this string text)
        {
            return long.Parse(text);
        }
    }
}
