/*
 * Mutable list of weekdays exposed through IWeekdays, with AddWeekday refusing duplicates.
 */
using zalnetec.awm.Data.Calendar;
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Waste.CollectionPoints
{
    public class WeekdayFilter : IWeekdays
    {
        private List<DayOfWeek> weekdays = new List<DayOfWeek>();

        public IEnumerable<DayOfWeek> Weekdays
        {
            get { return weekdays; }
            // The setter copies its input, and assigning null keeps the current days as a fresh
            // copy. Days passed to the setter are not deduplicated, unlike those added through
            // AddWeekday.
            set { weekdays = new List<DayOfWeek>(value ?? weekdays); }
        }

        public void AddWeekday(DayOfWeek day) {
            if(!weekdays.Contains(day))
                weekdays.Add(day);
        }

        public void RemoveWeekday(DayOfWeek day) {
            weekdays.Remove(day);
        }

        public void ClearWeekdays() {
            weekdays.Clear();
        }
    }
}
