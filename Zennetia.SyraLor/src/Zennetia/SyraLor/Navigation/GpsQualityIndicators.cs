using System;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// Each bit selects one indicator to report; the values can be combined.
    /// </summary>
    [Flags]
    public enum GpsQualityIndicators
    {
        /// <summary>
        /// No quality indicators.
        /// </summary>
        None = 0,
        /// <summary>
        /// The number of satellites.
        /// </summary>
        NumSats = 1,
        /// <summary>
        /// The GPS mode.
        /// </summary>
        Mode = 2,
        /// <summary>
        /// These three names are lowercase, unlike the others; use them as written.
        /// </summary>
        hdop = 4,
        pdop = 8,
        vdop = 16
    }
}
