using System;
using System.Collections.Generic;
using zalnetec.awm.Waste.CollectionVats;

namespace zalnetec.awm.Data.Calendar {

    public class CalendarHelper {
        /// <summary>
        /// Returns the <see cref="DateTime"/> of the first date of a calender week.
        /// </summary>
        /// <param name="year">The year to get the date from.</param>
        /// <param name="weekOfYear">The calender week to get the date from in the year.</param>
        /// <returns></returns>
        public static DateTime FirstDateOfWeekISO8601(int year, int weekOfYear) {
            // Week 1 contains the first Thursday of the year; jan1 shifted to that Thursday's week
            // anchors the calculation.
            DateTime jan1 = new DateTime(year, 1, 1);
            int daysOffset = (int)DayOfWeek.Thursday - (int)jan1.DayOfWeek;
            // Despite the name, this is the Thursday of the week containing 1 January, possibly in
            // the previous year.
            DateTime firstMonday = jan1.AddDays(daysOffset);
            var firstWeek = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(firstMonday, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            var weekNum = weekOfYear;
            // If that Thursday lies in week 1, the requested week is counted from it; otherwise it
            // belongs to the previous year's last week and no shift is applied.
            if (firstWeek == 1) {
                weekNum -= 1;
            }
            DateTime result = firstMonday.AddDays(weekNum * 7);
            // Thursday minus 3 days gives Monday; e.g. 2021: Jan 1 is Friday, offset -1 gives
            // Thursday Dec 31, week 53, so week 1 starts Jan 7 minus 3, Monday Jan 4.
            return result.AddDays(-3);
        }

        /// <summary>
        /// Returns the <see cref="DateTime"/> of the last date of a calender week.
        /// </summary>
        /// <param name="year">The year to get the date from.</param>
        /// <param name="weekOfYear">The calender week to get the date from in the year.</param>
        /// <returns></returns>
        public static DateTime LastDateOfWeekISO8601(int year, int weekOfYear) {
            DateTime jan1 = new DateTime(year, 1, 1);
            int daysOffset = (int)DayOfWeek.Thursday - (int)jan1.DayOfWeek;
            DateTime firstMonday = jan1.AddDays(daysOffset);
            var calenderWeek = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(firstMonday, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            var weekNum = weekOfYear;
            if (calenderWeek == 1) {
                weekNum -= 1;
            }
            DateTime result = firstMonday.AddDays(weekNum * 7);
            // Thursday plus 3 days gives the Sunday ending the week.
            return result.AddDays(3);
        }


        /// <summary>
        /// Returns the <see cref="DateTime"/> of the next <see cref="DayOfWeek"/> from the supplied datetime.
        /// </summary>
        /// <param name="now">The start date.</param>
        /// <param name="then">The target weekday.</param>
        public static DateTime NextWeekDayFrom(DateTime now, DayOfWeek then)
        {
            int nowDayOfWeek = (int)now.DayOfWeek;
            int thenDayOfWeek = (int)then;
            int ret = 0;

            // A same-weekday target returns the start date itself, not one week later; e.g. Friday
            // (5) to Tuesday (2) gives 7-5+2 = 4 days.
            if (nowDayOfWeek <= thenDayOfWeek)
            {
                ret = thenDayOfWeek - nowDayOfWeek;
            }
            else
            {
                ret = 7 - nowDayOfWeek + thenDayOfWeek;
            }

            return now.Date.AddDays(ret);
        }

        public bool WillHit(DateTime start, int weekInterval, DateTime requestDate)
        {
            foreach (var date in GenerateDates(start, requestDate, weekInterval))
            {
                // requestDate is compared with its time part, so a request carrying a time of day
                // never matches.
                if (date.Date == requestDate)
                    return true;
            }
            return false;
        }

        public List<DateTime> GenerateDates(DateTime start, DateTime end, int weekInterval, Dictionary<DateTime,DateTime> exceptions = null)
        {
            if (exceptions == null)
                exceptions = new Dictionary<DateTime, DateTime>();

            var ret = new List<DateTime>();
            var date = start.Date;
            // A weekInterval of zero or below never advances the date and loops forever.
            while (date <= end)
            {
                DateTime dateToAdd = date.Date;
                // Exceptions replace a generated date but do not move the series; the next date
                // still follows the original schedule.
                if (exceptions.ContainsKey(dateToAdd))
                    dateToAdd = exceptions[dateToAdd];
                ret.Add(dateToAdd);
                date = date.AddDays(7*weekInterval);
            }

            return ret;
        }

        public DateTime Max(DateTime date1, DateTime date2)
        {
            if (date1 > date2)
                return date1;
            return date2;
        }
        /// <summary>
        /// Checks if an <see cref="DateTime"/> is contained within some <see cref="BinServiceInfo"/> items.
        /// </summary>
        /// <param name="effectiveDate">The date to find.</param>
        /// <param name="serviceInfos">A collection of <see cref="BinServiceInfo"/> items to find in.</param>
        public static bool Contains(DateTime? effectiveDate, IEnumerable<BinServiceInfo> serviceInfos)
        {
            // A missing date counts as contained in any set of service infos, even an empty one.
            if (!effectiveDate.HasValue)
            {
                return true;
            }

            foreach (var serviceInfo in serviceInfos)
            {
                if (serviceInfo.Contains(effectiveDate.Value))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
