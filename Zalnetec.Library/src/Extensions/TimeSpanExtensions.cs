/*
 * Formats a duration as German text whose unit grows with its size. Below a minute it shows whole
 * seconds, below an hour whole minutes, below a day hh:mm, and beyond that days with or without
 * hours.
 */
using System;

namespace Zalnetec.Library.Extensions
{
    public static class TimeSpanExtensions
    {
        public static string ToHumanString(this TimeSpan duration)
        {
            string humanText;

            if (duration.TotalSeconds < 60)
            {
                // Sekundengenau
                if (duration.TotalSeconds < 2)
                {
                    // Anything under 2 seconds reads as 1 Sekunde, including zero and negative
                    // durations; 59.6 s falls to the branch below and rounds to "60 Sekunden".
                    humanText = "1 Sekunde";
                }
                else
                {
                    humanText = Math.Round(duration.TotalSeconds, 0).ToString() + " Sekunden";
                }
            }
            else if (duration.TotalMinutes < 60)
            {
                // Minutengenau
                if (duration.TotalMinutes < 2)
                {
                    humanText = "1 Minute";
                }
                else
                {
                    humanText = Math.Round(duration.TotalMinutes, 0).ToString() + " Minuten";
                }
            }
            else
            {
                // Stundengenau
                if (duration.TotalHours < 24)
                {
                    humanText = duration.ToString(@"hh\:mm") + " h";
                }
                else if (duration.TotalDays < 2)
                {
                    // Covers 24 to 48 hours; duration.Hours is the remainder after whole days, so
                    // 30 h gives "1 Tag 6 h".
                    humanText = $"1 Tag {duration.Hours} h";
                }
                else if (duration.TotalDays < 10)
                {
                    humanText = $"{duration.Days} Tage {duration.Hours} h";
                }
                else
                {
                    // From 10 days on, the hours are dropped.
                    humanText = $"{duration.Days} Tage";
                }
            }

            return humanText;
        }
    }
}
