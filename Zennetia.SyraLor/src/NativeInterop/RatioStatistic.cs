/*
 * Samples the ratio of two live values for a rolling average. Both delegates are read on every
 * call: ReadValue returns their current quotient, while CreateSample stores the raw pair with a
 * UTC timestamp for the base to keep.
 */
using System;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	internal class RatioStatistic : RollingAverage
	{
		private readonly Func<double> numerator;
		private readonly Func<double> denominator;

		public RatioStatistic(TimeSpan period, TimeSpan interval, Func<double> numerator, Func<double> denominator) : base(period, interval)
		{
			this.numerator = numerator;
			this.denominator = denominator;
		}

		internal override double ReadValue()
		{
			var numeratorValue = numerator();
			var denominatorValue = denominator();

			// A zero denominator yields 0.0 rather than infinity or NaN, so 3 over 4 gives 0.75,
			// while 3 over 0 gives 0.
			if (denominatorValue != 0.0)
			{
				return numeratorValue / denominatorValue;
			}

			return 0.0;
		}

		protected override ISample CreateSample()
		{
			double value = numerator();
			double total = denominator();
			DateTime now = DateTime.UtcNow;

			return new StatisticSample
			{
				Time = now, Value = value, Total = total
			};
		}

		private struct StatisticSample : ISample
		{
			private DateTime time;
			private double value;
			private double total;

			public DateTime Time
			{
				get
				{
					return time;
				}
				set
				{
					time = value;
				}
			}

			public double Value
			{
				get
				{
					return this.value;
				}
				set
				{
					this.value = value;
				}
			}

			public double Total
			{
				get
				{
					return total;
				}
				set
				{
					total = value;
				}
			}
		}
	}
}
