using System;
using System.Linq;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.Navigation
{
	/// <summary>
	/// Various methods for converting units of distance into strings more suitable for display.
	/// </summary>
	public class DistanceFormatter
	{
	    /// <summary>
		/// Converts the specified distance to an abbreviated string.
		/// </summary>
		/// <param name="radians">Radius of the earth units..</param>
		/// <param name="system">The system.</param>
		/// <returns></returns>
		public static string Format(double radians, UnitSystem system)
		{
			// An unrecognised unit system yields an empty string rather than throwing, so callers
			// always get a non-null result.
			switch (system)
			{
				case UnitSystem.ImperialFeet: return FormatImperialFeet(radians);
				case UnitSystem.ImperialYards: return FormatImperialYards(radians);
				case UnitSystem.Metric: return FormatMetric(radians);
			    default: return string.Empty;
			}
		}

	    /// <summary>
		/// Rounds a distance for display, e.g. 183.283 to 180 and 1283.283 to 1280.
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		private static string RoundedFormat(double d)
		{
			// These are jsut to get small numbers rounded effectively.
			if (d < 10 && d > -10)
				return Math.Round(d).ToString();

			// Truncate the fractional part
			d = Math.Floor(d);

			// Get the numbers of digits in the whole number
			var parts = d.ToString();

			// If it has more then 3 digits, then round to the first 3
			if (parts.Length > 3)
			{
				// Scales to three leading digits, e.g. 1283 has four digits so it becomes 128.3
				// and later 1280.
				d = d / (Math.Pow(10, (parts.Length - 3)));
			}
			else
			{
				// Round to significant figures.
				d = d / (Math.Pow(10, Math.Max(parts.Length - 2, 1)));
			}

			d = Math.Round(d);

			// Converting d to a real distance in the original units.
			if (parts.Length > 3)
			{
				d = d * (Math.Pow(10, (parts.Length - 3)));
			}
			else
			{
				// Numbers of two or three digits are rounded to tens, e.g. 183 becomes 18.3, then
				// 18, then 180.
				d = d * (Math.Pow(10, Math.Max(parts.Length - 2, 1)));
			}

			return d.ToString();
		}


		private static string FormatMetric(double radians)
		{
			var meters = MathUtil.ConvertUnits(radians, DistanceUnit.RADIANS, DistanceUnit.METERS);
			// Exactly 1000 m stays on the metre branch and prints as "1000m".
			if (meters > 1000)
				return string.Format("{0:0.0}km", meters/1000);

			// The cast truncates toward zero, so 187 m shows as 180m rather than 190m.
			return string.Format("{0:0}m", (int)(meters/10)*10);
		}

		private static string FormatImperialMiles(double radians)
		{
			var miles = MathUtil.ConvertUnits(radians, DistanceUnit.RADIANS, DistanceUnit.MILES);

			// From 0.95 mi upward whole miles are shown, so 0.95 already prints as "1 mi".
			if (miles >= 0.95)
			{
				return string.Format("{0:0} mi", RoundMiles(miles));
			}
			if (miles >= 0.7)
			{
				return "3/4 mi";
			}
			if (miles >= 0.45)
			{
				return "1/2 mi";
			}
			if (miles >= 0.2)
			{
				return "1/4 mi";
			}

			// Null means the distance is under 0.2 mi, and the caller falls back to feet or yards.
			return null;
		}

		private static string FormatImperialFeet(double radians)
		{
			string milesText =  FormatImperialMiles(radians);
			if (milesText != null)
				return milesText;

			var feet = MathUtil.ConvertUnits(radians, DistanceUnit.RADIANS, DistanceUnit.FEET);
			return RoundedFormat(feet) + " ft";
		}

		private static string FormatImperialYards(double radians)
		{
			string milesText = FormatImperialMiles(radians);
			if (milesText != null)
				return milesText;

			var yards = MathUtil.ConvertUnits(radians, DistanceUnit.RADIANS, DistanceUnit.YARDS);
			return RoundedFormat(yards) + " yd";
		}

		/// <summary>
		/// All 2 sigfig rounding, starting off by rounding only for values bigger then 50 and switching to
		/// sigfig for bigger values. 
		/// </summary>
		/// <param name="distance"></param>
		/// <returns></returns>
		private static double RoundMiles(double distance)
		{
			// The thresholds are checked from largest down, so each value takes the coarsest
			// rounding its size allows.
			if (distance >= 100)
				return MathUtil.RoundToSignificantFigures(distance, 2);

			if (distance >= 50)
				return MathUtil.RoundToIncrement(distance, 10);

			if(distance >= 20)
				return MathUtil.RoundToIncrement(distance, 5);
			
			return Math.Round(distance);
		}
    }
}
