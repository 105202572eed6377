namespace Zalnetec.Library.Visuals.Extensions
{
    using System;
    using System.Drawing;
    using System.Globalization;

    public static class ColorExtensions
    {
        /// <summary>
        /// Reads a color as it is stored in the configuration: a color name ("Red") or its ARGB value in hex, with or
        /// without '#' ("#FFCF1B1B", "c8ff0000", as <see cref="Color.Name"/> gives for a color without a name). Six
        /// hex digits are taken as opaque RGB.
        /// </summary>
        public static Color ToColor(this string text)
        {
            var value = text.Trim().TrimStart('#');
            if ((value.Length == 8 || value.Length == 6)
                && UInt32.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
            {
                if (value.Length == 6)
                    argb |= 0xFF000000;
                return Color.FromArgb(unchecked((int)argb));
            }

            return Color.FromName(value);
        }

        /// <summary>
        /// The ARGB value as eight hex digits, e.g. "FFFF0000" for red; <see cref="ToColor"/> reads it back.
        /// </summary>
        public static string ToHex(this Color color)
        {
            return color.ToArgb().ToString("X8");
        }

        /// <summary>
        /// The same color as a WPF color.
        /// </summary>
        public static System.Windows.Media.Color Convert(this Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
