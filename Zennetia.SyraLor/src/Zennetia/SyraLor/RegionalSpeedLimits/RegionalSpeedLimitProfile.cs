using System;

namespace Zennetia.SyraLor.RegionalSpeedLimits
{
    /// <summary>
    /// The set of regional speed limits that speed limit queries and speed limit rendering use.
    /// </summary>
    public class RegionalSpeedLimitProfile
    {
        private static readonly RegionalSpeedLimitProfile defaultProfile = new RegionalSpeedLimitProfile(IntPtr.Zero);

        private readonly IntPtr nativeRegionalSpeedLimits;

        internal RegionalSpeedLimitProfile(IntPtr nativeRegionalSpeedLimits)
        {
            this.nativeRegionalSpeedLimits = nativeRegionalSpeedLimits;
        }

        /// <summary>
        /// The limits the map data itself carries.
        /// </summary>
        public static RegionalSpeedLimitProfile Default
        {
            get { return defaultProfile; }
        }

        /// <summary>
        /// The engine's handle of these limits; zero stands for the limits of the map data.
        /// </summary>
        internal IntPtr NativeRegionalSpeedLimits
        {
            get { return nativeRegionalSpeedLimits; }
        }
    }
}
