using System;

namespace Zennetia.SyraLor.InternalAPI.Routing {
	/// <summary>
	/// A helper structure to store the time/distance between two points in a route
	/// </summary>
	public struct TimeAndDistance : IEquatable<TimeAndDistance> {
		/// <summary>
		/// a nicer hours/minutes/seconds combinations
		/// </summary>
		public readonly TimeSpan Time;
		/// <summary>
		/// the distance in metres that separates the points
		/// </summary>
		public readonly double Distance;

		/// <summary>
		/// Sub-second parts of the time are dropped, so 90.7 seconds is stored as 1:30, and
		/// equality compares whole seconds only.
		/// </summary>
		public TimeAndDistance(TimeSpan time, double distance) {
			Time = new TimeSpan(time.Days, time.Hours, time.Minutes, time.Seconds);
			Distance = distance;
		}

		/// <summary>
		/// The zero TimeAndDistance
		/// </summary>
		public static TimeAndDistance Zero {
			get { return new TimeAndDistance(TimeSpan.Zero, 0); }
		}

		/// <summary>
		/// Equality operator for 2 <see cref="TimeAndDistance"/> Values
		/// </summary>
		public static bool operator == (TimeAndDistance a, TimeAndDistance b) {
			// Distance uses exact double equality, with no tolerance.
			return a.Distance == b.Distance && a.Time == b.Time;
		}

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator != (TimeAndDistance a, TimeAndDistance b) {
			return a.Distance != b.Distance || a.Time != b.Time;
		}

		/// <summary>
		/// Override of the ToString method
		/// </summary>
		public override string ToString() {
			return "(" + Time + ", " + Distance + ")";
		}

		/// <summary>
		/// Test if this is equal to obj
		/// </summary>
		public override bool Equals(object obj) {
			return obj is TimeAndDistance && Equals((TimeAndDistance)obj);
		}

		/// <summary>
		/// Override of GetHashCode
		/// </summary>
		public override int GetHashCode() {
			// The hash is taken from the text of both fields.
			return ToString().GetHashCode();
		}

		/// <summary>
		/// Test for equality with another TimeAndDistance object.
		/// </summary>
		public bool Equals(TimeAndDistance other) {
			return Distance == other.Distance && Time == other.Time;
		}
	}
}
