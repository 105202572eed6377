using Zalnetec.Library.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Data
{
	/// <summary>
	/// Represents a calendar date independent of a specific year. Use this class carefully, because support
	/// for calendar functions as leap years is not given.
	/// </summary>
	public class Date : StateObject
	{
		private int month = 1;
		private int day = 1;

		/// <summary>
		/// Gets or sets the month of the date
		/// </summary>
		public int Month
		{
			get { return month; }
			set
			{
				if (value <= 0 || value > 12)
				{
					throw new ArgumentOutOfRangeException("Der Monat muss zwischen 1 und 12 liegen");
				}
				SetDirty(month, value);
				month = value;
				OnPropertyChanged("Month");
			}
		}

		/// <summary>
		/// Gets or sets the day of the date
		/// </summary>
		public int Day
		{
			get { return day; }
			set
			{
				// Checked against the current month, so set Month before Day; with a leap-year
				// table, February 29 is always accepted.
				if (value <= 0 || value > daysInMonths[month - 1])
				{
					throw new ArgumentOutOfRangeException(String.Format("Der Tag muss zwischen 1 und {0} liegen!", daysInMonths[month - 1]));
				}
				SetDirty(day, value);
				day = value;
				OnPropertyChanged("Day");
			}
		}

		/// <summary>
		/// Initializes a new Date with the given day of the year
		/// </summary>
		/// <param name="dayOfYear">The day of the year (1 to 365/366)</param>
		public Date(int dayOfYear)
		{
			// 2020 is a leap year, so day numbers 1 to 366 map onto the leap-year table below; 60
			// gives February 29.
			DateTime dd = new DateTime(2020, 1, 1).AddDays(dayOfYear - 1);
			Month = dd.Month;
			Day = dd.Day;
		}

		private static readonly List<int> daysInMonths = new List<int> { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

		/// <summary>
		/// Returns the day of the year for this object of DateTime, assuming a Leap Year.
		/// </summary>
		public int Days
		{
			get
			{
				// Sums the preceding months and adds the day, e.g. March 1 gives 31 + 29 + 1 = 61.
				return daysInMonths.GetRange(0, Math.Max(0, month - 1)).Sum() + day;
			}
		}
	}
}
