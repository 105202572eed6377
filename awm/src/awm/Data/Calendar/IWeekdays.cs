using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Data.Calendar
{
    /// <summary>
    /// Beschreibt ein Interface für Datenklassen die einen auf Wochentagen basierenden Gültigkeitszeitraum haben.
    /// </summary>
    public interface IWeekdays
    {
        /// <summary>
        /// Gibt alle Wochentage zurück, für die der Zeitraum gültig ist.
        /// </summary>
        /// <value>Die Wochentage</value>
        IEnumerable<DayOfWeek> Weekdays { get; set; }

        /// <summary>
        /// Fügt einen bestimmten Wochentag zu den gültigen Wochentagen hinzu.
        /// </summary>
        /// <param name="day">Der Wochentag</param>
        void AddWeekday(DayOfWeek day);

        /// <summary>
        /// Entfernt einen bestimmten Wochentag aus den gültigen Wochentagen.
        /// </summary>
        /// <param name="day">Der Wochentag</param>
        void RemoveWeekday(DayOfWeek day);

        /// <summary>
        /// Entfernt alle gültigen Wochentage.
        /// Ein leere Liste gilt als alle Wochentage als gültig.
        /// </summary>
        void ClearWeekdays();
    }
}
