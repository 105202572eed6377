using System;

namespace NativeInterop
{
    /// <summary>
    /// A rolling average of a ratio: each tick samples a value and the total it is a share of
    /// (for example rejected and all requests of the tick), and the average over the interval is
    /// the summed values divided by the summed totals (see <see cref="RollingAverage.GetAverage"/>),
    /// so ticks with more requests weigh more.
    /// </summary>
    internal class WeightedRollingAverage : RollingAverage
    {
        private readonly Func<double> getValue;
        private readonly Func<double> getTotal;

        internal WeightedRollingAverage(TimeSpan timerSpan, TimeSpan interval, Func<double> getValue, Func<double> getTotal)
            : base(timerSpan, interval)
        {
            if (getValue == null)
                throw new ArgumentNullException("getValue");
            if (getTotal == null)
                throw new ArgumentNullException("getTotal");
            this.getValue = getValue;
            this.getTotal = getTotal;
        }

        internal override double ReadValue()
        {
            return getValue();
        }

        /// <summary>
        /// Reads the value, then the total, once each per tick (take-style counters reset when
        /// read, so each sample covers its own tick).
        /// </summary>
        protected override ISample CreateSample()
        {
            double value = getValue();
            double total = getTotal();
            return new WeightedSample { Time = DateTime.UtcNow, Value = value, Total = total };
        }

        private struct WeightedSample : ISample
        {
            public DateTime Time { get; set; }
            public double Value { get; set; }
            public double Total { get; set; }
        }
    }
}
