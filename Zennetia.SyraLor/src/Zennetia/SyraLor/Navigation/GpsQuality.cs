using System;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// Quality of a GPS fix. <see cref="indicators"/> tells which of the other fields the
    /// receiver actually reported.
    /// </summary>
    public struct GpsQuality
    {
        public GpsQualityIndicators indicators;
        public GpsFixType Mode;
        public int NumSats;
        public double hdop;
        public double pdop;
        public double vdop;

        public override string ToString()
        {
            return string.Format("{0}, {1} sats, hdop {2}", Mode, NumSats, hdop);
        }
    }
}
