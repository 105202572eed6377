namespace Zalnetec.Library.Visuals
{
    using System;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// Colors for new objects on the map: fully random ones, or the named system colors (random or one after the
    /// other).
    /// </summary>
    public static class RandomColors
    {
        private static readonly Random random = new Random();
        private static readonly object lockObject = new object();
        private static int nextSystemColorIndex = 0;

        /// <summary>
        /// The named, opaque colors without the system UI colors (Window, Control, …) and without white and black
        /// tones that vanish on the map.
        /// </summary>
        private static readonly Color[] systemColors = Enum.GetValues(typeof(KnownColor))
            .Cast<KnownColor>()
            .Select(Color.FromKnownColor)
            .Where(c => !c.IsSystemColor && c.A == 255 && c.GetBrightness() > 0.15 && c.GetBrightness() < 0.9)
            .ToArray();

        public static Color GetRandomColor()
        {
            lock (lockObject)
                return Color.FromArgb(random.Next(256), random.Next(256), random.Next(256));
        }

        public static Color GetSystemColor()
        {
            lock (lockObject)
                return systemColors[random.Next(systemColors.Length)];
        }

        /// <summary>
        /// Goes through the named colors in turn and starts again after the last one.
        /// </summary>
        public static Color GetNextSystemColor()
        {
            lock (lockObject)
            {
                var color = systemColors[nextSystemColorIndex];
                nextSystemColorIndex = (nextSystemColorIndex + 1) % systemColors.Length;
                return color;
            }
        }
    }
}
