using System;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>Small helpers the navigation code calls on strings and distances.</summary>
    internal static class NavigationExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>A distance in radians, in <paramref name="units"/>.</summary>
        public static double DistToUnits(this double radians, DistanceUnit units)
        {
            return MathUtil.DistToUnits(radians, units);
        }
    }
}
