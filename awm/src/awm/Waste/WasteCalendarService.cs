/*
 * Finds a tour's first run on or after a calendar start by stepping from the tour's start in weeks
 * of its shortest rhythm.
 */
using zalnetec.awm.Planning.Tours;
using System;
using System.Linq;

namespace zalnetec.awm.Waste
{
	public class WasteCalendarService
	{
		public DateTime GetFirstExecutionDate(DateTime calendarStart, Tour tour)
		{
			if (calendarStart <= tour.StartDate)
			{
				return tour.StartDate;
			}
			DateTime roll = tour.StartDate;
			var rhythms = Planning.RhythmHelper.GetRhythms(tour.Rhythms);
			while (roll < calendarStart)
			{
				// Add the shortest rhythm as roll
				roll = roll.AddDays(7 * rhythms.Min());
			}
			return roll;
		}
	}
}
