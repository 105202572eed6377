using System;

namespace Zalnetec.Library.Data
{
    public class DateTimeHelper
    {
        /// <summary>
        /// Holt Monatsanfang des aktuellen Monats als DateTime.
        /// </summary>
        /// <returns>DateTime</returns>
        public static DateTime GetThisMonthsBegin()
        {
            // Local clock; the time part is midnight.
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        }

        /// <summary>
        /// Holt Monatsende des aktuellen Monats als DateTime.
        /// </summary>
        /// <returns>DateTime</returns>
        public static DateTime GetThisMonthsEnd()
        {
            // The result is midnight at the start of the last day of the month.
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month,
                    DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
        }
    }
}
