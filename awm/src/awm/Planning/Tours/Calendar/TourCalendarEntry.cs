/*
 * Pairs a calendar date with the tour scheduled on it.
 */
using System;

namespace zalnetec.awm.Planning.Tours.Calendar
{
    public class TourCalendarEntry
    {
        public DateTime Date { get; set; }
        public Tour Tour { get; set; }
    } 
}
