using System;

namespace Zalnetec.Library.Extensions
{
    /// <summary>
    /// Low-Level Helfermethoden, die Datumswerte interpolieren, d.h. Zwischenwerte zwischen zwei Zeiten liefern
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Arbeitszeiten interpolieren (zwischen zwei Zeiten liegende Zeit ermitteln).
        /// </summary>
        /// <param name="time1">Erste Uhrzeit (bzw. Datum und Uhrzeit, so dies denn sinnvoll ist, weil die Methode keine Datumsbestandteile weglässt)</param>
        /// <param name="time2">Zweite Uhrzeit (bzw. Datum und Uhrzeit)</param>
        /// <param name="interpolation">Ziel zwischen den beiden Uhrzeiten. 0 = Erste Zeit, 1 = Zweite Zeit, dazwischen entsprechend Mitte etc.</param>
        /// <returns>Die Uhrzeit, die das gewünschte Ziel der Interpolation entspricht.</returns>
        public static DateTime Interpolate(DateTime time1, DateTime time2, double interpolation = 0.5)
        {
            // Both 0 and 1 are allowed; anything outside that range throws.
            if (interpolation < 0 || interpolation > 1)
            {
                throw new ArgumentOutOfRangeException("Der Interpolationsparameter für Uhrzeiten muss zwischen 0 und 1 liegen!");
            }

            // Example: time1 08:00, time2 16:00 and interpolation 0.25 give 10:00. If time2 is
            // earlier than time1, ticks is negative and the result moves backwards from time1.
            long ticks = time2.Ticks - time1.Ticks;

            DateTime result = time1.Add(new TimeSpan((long)(ticks * interpolation)));

            return result;
        }

        /// <summary>
        /// Gibt den Sonntag (ersten Tag) der Woche des angegebenen Datums als Datum zurück.
        /// </summary>
        /// <param name="sourceDateTime">Datum</param>
        /// <returns>Datum des Sonntags der Woche</returns>
        public static DateTime GetFirstDayOfWeek(this DateTime sourceDateTime)
        {
            // Sunday is 0 in DayOfWeek, so subtracting the day number steps back to Sunday.
            // Wednesday (3) gives AddDays(-3). The time of day is kept.
            DayOfWeek sourceDayOfWeek = (DayOfWeek)(0 - sourceDateTime.DayOfWeek);
            sourceDateTime = sourceDateTime.AddDays((int)sourceDayOfWeek);
            return sourceDateTime;
        }
        /// <summary>
        /// Gibt den Samstag (letzten Tag) der Woche des angegebenen Datums als Datum zurück.
        /// </summary>
        /// <param name="sourceDateTime">Datum</param>
        /// <returns>Datum des Samstags der Woche</returns>
        public static DateTime GetLastDayOfWeek(this DateTime sourceDateTime)
        {
            // Wednesday (3) gives AddDays(3), which is Saturday; Saturday itself gives 0. The time
            // of day is kept.
            DayOfWeek sourceDayOfWeek = (DayOfWeek)(6 - sourceDateTime.DayOfWeek);
            sourceDateTime = sourceDateTime.AddDays((int)sourceDayOfWeek);
            return sourceDateTime;
        }
        /// <summary>
        /// Gibt den Monatsanfang zurück
        /// </summary>
        /// <returns>Datum des ersten Tages im aktuellen Monat</returns>
        public static DateTime GetFirstDayOfMonth()
        {
            // Based on the local clock at call time; the time part is midnight.
            return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        }

        /// <summary>
        /// Gibt das Monatsende zurück.
        /// </summary>
        /// <returns>Datum des letzten Tages im aktuellen Monat</returns>
        public static DateTime GetLastDayOfMonth()
        {
            // DaysInMonth handles leap years, giving 29 for February in a leap year. The time part
            // is midnight.
            return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month));
        }

        /// <summary>
        /// Liefert den Zeitpunkt an dem der angegebene Tag endet 
        /// </summary>
        /// <remarks>
        /// Sollte das Datum keinen Zeitpunkt enthalten (DateTime.Date), wird
        /// das Ende des angegebenen Tages als Ergebnis geliefert.
        /// </remarks>
        /// <example>
        /// var datum = new DateTime(2011, 01, 01);
        /// var endOfDay = datum.GetEndOfDay();
        /// 
        /// Console.WriteLine( endOfDay ); // 01.01.2011 23:59:59
        /// </example>
        /// <param name="time">Zeitpunkt des Tages der beachtet werden soll.</param>
        /// <returns>Letzter Zeitpunkt des Tages.</returns>
        public static DateTime GetEndOfDay(this DateTime time)
        {
            // The input's time is dropped first, so the result is 23:59:59 of that day. Values
            // within the final second after 23:59:59.000 compare greater than the result.
            return time.Date
                       .AddDays(1)
                       .Subtract(TimeSpan.FromSeconds(1));
        }
    }
}
