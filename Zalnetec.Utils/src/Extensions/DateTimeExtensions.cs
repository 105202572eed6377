using System;
using System.Globalization;

namespace Zalnetec.Utils.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime Interpolate(DateTime time1, DateTime time2, double interpolation = 0.5)
        {
            if (interpolation < 0 || interpolation > 1)
            {
                throw new ArgumentOutOfRangeException(
                    "Der Interpolationsparameter für Uhrzeiten muss zwischen 0 und 1 liegen!");
            }

            // Ticks are used so that time1 = 10:00, time2 = 12:00 with 0.25 gives 10:30; the order
            // of time1 and time2 may be reversed.
            long diff = time2.Ticks - time1.Ticks;
            return time1.Add(new TimeSpan((long)(diff * interpolation)));
        }

        /// <summary>
        /// Gets the first day of week.
        /// </summary>
        /// <param name="sourceDateTime">The source date time.</param>
        public static DateTime GetFirstDayOfWeek(this DateTime sourceDateTime)
        {
            //Set First Day of Week to Sunday
            DayOfWeek firstDayOfWeek = (DayOfWeek)(((int)DayOfWeek.Sunday) - ((int)sourceDateTime.DayOfWeek));

            // The offset is 0 - DayOfWeek, e.g. Wednesday (3) goes back 3 days to Sunday; the time
            // of day is kept.
            sourceDateTime = sourceDateTime.AddDays((int)firstDayOfWeek);
            return sourceDateTime;
        }

        /// <summary>
        /// Gets the last day of week.
        /// </summary>
        /// <param name="sourceDateTime">The source date time.</param>
        public static DateTime GetLastDayOfWeek(this DateTime sourceDateTime)
        {
            //Rseset's From sunday to saturday (Last Day of Week)
            DayOfWeek lastDayOfWeek = (DayOfWeek)(((int)DayOfWeek.Saturday) - ((int)sourceDateTime.DayOfWeek));

            // Saturday is 6, so Wednesday moves forward 3 days; the time of day is kept.
            sourceDateTime = sourceDateTime.AddDays((int)lastDayOfWeek);
            return sourceDateTime;
        }

        /// <summary>
        /// Gets the first day of month.
        /// </summary>
        public static DateTime GetFirstDayOfMonth()
        {
            // Both month helpers read today's date and ignore any input.
            return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        }

        /// <summary>
        /// Gets the last day of month.
        /// </summary>
        public static DateTime GetLastDayOfMonth()
        {
            return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month));
        }

        /// <summary>
        /// Gets the end of day.
        /// </summary>
        /// <param name="time">The time.</param>
        public static DateTime GetEndOfDay(this DateTime time)
        {
            // Gives 23:59:59 with no sub-second part, the same as ToEndOfDay.
            return time.Date.AddDays(1).Subtract(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Gets the start of day.
        /// </summary>
        /// <param name="time">The time.</param>
        public static DateTime ToStartOfDay(this DateTime time)
        {
            return time.Date;
        }

        /// <summary>
        /// Gets the end of day.
        /// </summary>
        /// <param name="time">The time.</param>
        public static DateTime ToEndOfDay(this DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, 23, 59, 59);
        }

        /// <summary>
        /// Returns the first day of the week that the specified
        /// date is in.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime date, DayOfWeek startOfWeek = DayOfWeek.Monday)
        {
            // Adding 7 keeps the result non-negative before the modulo, e.g. Sunday (0) with a
            // Monday start gives 6 days back.
            int diff = ((int)date.DayOfWeek - (int)startOfWeek + 7) % 7;

            return date.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Returns the last day of the week that the specified
        /// date is in.
        /// </summary>
        public static DateTime EndOfWeek(this DateTime date, DayOfWeek endOfWeek = DayOfWeek.Sunday)
        {
            int diff = ((int)endOfWeek - (int)date.DayOfWeek + 7) % 7;

            // Unlike StartOfWeek, the time of day is kept here.
            return date.AddDays(diff);
        }

        public static DateTime FirstDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime LastDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Ermittelt die Anzahl der Tage zwischen den beiden Daten,
        /// wobei die Uhrzeit ignoriert wird
        /// </summary>
        /// <param name="date1">das erste Datum</param>
        /// <param name="date2">das zweite Datum</param>
        public static int GetCountOfDaysInRange(this DateTime date1, DateTime date2)
        {
            return Math.Abs((date1.Date - date2.Date).Days);
        }

        /// <summary>
        /// Liefert, ob ein Zeitpunkt in einem gegebenen Intervall liegt
        /// </summary>
        /// <returns>true wenn im abgeschlossenen Intervall</returns>
        public static bool IsInRange(this DateTime date, DateTime start, DateTime end)
        {
            if (start > end)
            {
                // The interval is closed and the bounds are order-independent.
                Swap(ref start, ref end);
            }

            return date >= start && date <= end;
        }

        public static bool IsFromSameWeek(this DateTime first, DateTime second,
            DayOfWeek firstDayOfWeek = System.DayOfWeek.Monday)
        {
            if (first > second)
            {
                Swap(ref first, ref second);
            }

            var dayDiff = (second.Date - first.Date).TotalDays;
            if (dayDiff >= 7)
            {
                return false;
            }

            // Days before the week start are shifted by 7 so that the week reads in order; with a
            // Monday start, Sunday becomes 7.
            var daysDiff = (int)first.DayOfWeek + ((int)first.DayOfWeek < (int)firstDayOfWeek ? 7 : 0);
            var day2Diff = (int)second.DayOfWeek + ((int)second.DayOfWeek < (int)firstDayOfWeek ? 7 : 0);

            // Under 7 days apart, the dates are in the same week exactly when the later one does
            // not wrap past the week start.
            return day2Diff >= daysDiff;
        }

        public static DateTime ToWithoutMilliseconds(this DateTime date)
        {
            // Drops every tick below a whole second, including sub-millisecond ticks; Kind is
            // kept.
            return date.AddTicks(-(date.Ticks % TimeSpan.TicksPerSecond));
        }

        private static void Swap<T>(ref T one, ref T two)
        {
            T tmp = one;
            one = two;
            two = tmp;
        }

        /// <summary>
        /// Calculates the week number of the given date.
        /// </summary>
        public static int GetWeekNumber(this DateTime date)
        {
            var calendar = CultureInfo.InvariantCulture.Calendar;

            int weekNumber = calendar.GetWeekOfYear(
                time: date,
                rule: CalendarWeekRule.FirstFourDayWeek,
                firstDayOfWeek: DayOfWeek.Monday);

            // Week number 53 is not regarded separately and is treated as week 1.
            if (weekNumber == 53) weekNumber = 1;

            return weekNumber;
        }
    }
}
