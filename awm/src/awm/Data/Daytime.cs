using Zalnetec.Library.Data;
using System;

namespace zalnetec.awm.Data
{
	/// <summary>
	/// Represents a daytime in the format of hours and minites without an association to a specific date.
	/// </summary>
	[Serializable]
	public class DayTime : PropertyChangedNotifier
	{
		private int hour;
		private int minute;

		public DayTime()
		{
			Hour = 0;
			Minute = 0;
		}

		public DayTime(int minutes)
		{
			Hour = minutes / 60;
			// Splits a minute count, e.g. 135 gives 2:15. Values from 1500 upward give an hour
			// over 24 and throw; negative values also throw.
			Minute = minutes - (Hour * 60);
		}

		/// <summary>
		/// Creates a new DayTime instance with the given hour and minute
		/// </summary>
		/// <param name="hour">The hour of the daytime to construct</param>
		/// <param name="minute">The minute of the daytime to construct</param>
		public DayTime(int hour, int minute)
		{
			Hour = hour;
			Minute = minute;
		}

		/// <summary>
		/// Creates a new DayTime instance with with hour and minute of the given DateTime instance
		/// </summary>
		/// <param name="dateTime">The time provider</param>
		public DayTime(DateTime dateTime)
		{
			Hour = dateTime.Hour;
			Minute = dateTime.Minute;
		}

		/// <summary>
		/// Gets or sets the hour portion of the object
		/// </summary>
		public int Hour
		{
			get { return hour; }
			set
			{
				if (value < 0 || value > 24)
				{
					throw new ArgumentOutOfRangeException("Der Wert für die Stunde muss zwischen 0 und 24 liegen");
				}
				// Hour 24 is allowed only as 24:00, marking the end of the day.
				if(value == 24 && minute != 0)
				{
					throw new ArgumentOutOfRangeException("Für die Stunde 24 ist nur der Minutenwert 0 gültig");
				}
				hour = value;
				OnPropertyChanged("Hour");
			}
		}

		/// <summary>
		/// Gets or sets the minute portion of the object
		/// </summary>
		public int Minute
		{
			get { return minute; }
			set
			{
				if (value < 0 || value > 59)
				{
					throw new ArgumentOutOfRangeException("Der Wert für die Minute muss zwischen 0 und 59 liegen");
				}
				// The setter rejects a non-zero minute once Hour is 24, so with the two-value
				// constructor an hour of 24 must come with minute 0.
				if (Hour == 24 && value != 0)
				{
					throw new ArgumentOutOfRangeException("Für die Stunde 24 ist nur der Minutenwert 0 gültig");
				}
				minute = value;
				OnPropertyChanged("Minute");
			}
		}

		public int TotalMinutes
		{
			get
			{
				return Hour * 60 + Minute;
			}
		}


		#region Overrides

		public override string ToString()
		{
			string retVal = "";
			if (Hour < 10)
			{
				retVal += "0";
			}
			retVal += Hour.ToString() + ":";

			if (Minute < 10)
			{
				retVal += "0";
			}
			retVal += Minute.ToString();

			return retVal;
		}

		public static DayTime Parse(string text)
		{
			// Expects "H:M"; missing parts or non-numeric text throw from indexing or int.Parse.
			var s = text.Split(new Char[] { ':' });
			return new DayTime(int.Parse(s[0]), int.Parse(s[1]));
		}

		public override bool Equals(object obj)
		{
			if (obj is DayTime)
			{
				// Equality compares Hour * 100 + Minute, which is unique because Minute stays
				// below 100, so two instances are equal exactly when hour and minute match.
				return (obj as DayTime).GetHashCode().Equals(GetHashCode());
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Hour * 100 + Minute;
		}
		#endregion
	}
}
