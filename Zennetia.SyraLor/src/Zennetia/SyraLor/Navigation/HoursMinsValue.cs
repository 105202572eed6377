using System;
using System.Globalization;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>A time of hours and minutes as shown to the driver, e.g. "2:05".</summary>
    internal class HoursMinsValue
    {
        public HoursMinsValue(int hours, int minutes)
        {
            Hours = hours;
            Minutes = minutes;
        }

        public int Hours { get; private set; }

        public int Minutes { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}:{1:00}", Hours, Minutes);
        }
    }
}
