/*
 * Turns a duration into a short German phrase, choosing seconds, minutes, hh:mm hours or days by
 * its size.
 */
using System;

namespace Zalnetec.Utils.Extensions
{
    public static class TimeSpanExtensions
    {
        public static string ToHumanString(this TimeSpan duration)
        {
            if(duration.TotalSeconds < 60)
            {
                // Anything under two seconds, zero and negatives included, reads "1 Sekunde".
                // Longer values are rounded with banker's rounding, so 2.5 s gives "2 Sekunden"
                // and 59.6 s gives "60 Sekunden".
                if (duration.TotalSeconds < 2)
                {
                    return "1 Sekunde";
                }
                else
                {
                    return Math.Round(duration.TotalSeconds, 0).ToString() + " Sekunden";
                }
            }
            else if (duration.TotalMinutes < 60)
            {
                if (duration.TotalMinutes < 2)
                {
                    return "1 Minute";
                }
                else
                {
                    return Math.Round(duration.TotalMinutes, 0).ToString() + " Minuten";
                }
            }
            else if (duration.TotalHours < 24)
            {
                // Under a day, hours and minutes show as two digits each: 90 minutes gives "01:30
                // h".
                return duration.ToString(@"hh\:mm") + " h";
            }
            else
            {
                // From one day on, only whole days and the hour part show: 30 h gives "1 Tag 6 h"
                // and 3 days 5 h gives "3 Tage 5 h". From 10 days on, the hours are dropped.
                if (duration.TotalDays < 2)
                {
                    return string.Format("1 Tag {0} h", duration.Hours);
                }
                else if (duration.TotalDays < 10)
                {
                    return string.Format("{0} Tage {1} h", duration.Days, duration.Hours);
                }
                else
                {
                    return string.Format("{0} Tage", duration.Days);
                }
            }
        }
    }
}
