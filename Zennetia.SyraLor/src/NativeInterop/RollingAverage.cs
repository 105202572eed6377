/*
 * Keeps a time-bounded queue of sampled values and reports their average. Instances are grouped by
 * sampling period. Register adds each instance to a static list keyed by that period, and one
 * shared timer per period calls Record on every member of the list. Record prunes expired samples
 * and enqueues a new one. GetAverage prunes the same way, then divides the summed values by the
 * summed sample totals, so overriding CreateSample can weight samples.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
    internal partial class RollingAverage
    {
        /// <summary>
        /// Maps each sampling period to the instances sampled on it, and serves as the lock
        /// guarding creation of a period's list and timer.
        /// </summary>
        private static readonly Dictionary<TimeSpan, List<RollingAverage>> _intervalsLookup = new Dictionary<TimeSpan, List<RollingAverage>>();
        /// <summary>
        /// Holds every timer Register creates so each stays referenced; nothing here removes or
        /// disposes them.
        /// </summary>
        private static readonly List<Timer> _timers = new List<Timer>();
        private readonly Queue<ISample> _values = new Queue<ISample>();
        private readonly TimeSpan _timerSpan;
        private readonly TimeSpan _interval;
        private readonly object _thisLock = new object();
        private readonly Function<double> _getValueFunc;

        private RollingAverage(TimeSpan timerSpan, TimeSpan interval, Function<double> getValue)
        {
            _timerSpan = timerSpan;
            _interval = interval;
            _getValueFunc = getValue;
        }
        internal RollingAverage(TimeSpan timerSpan, TimeSpan interval)
        {
            _timerSpan = timerSpan;
            _interval = interval;
        }

        public static RollingAverage Create(TimeSpan timerSpan, TimeSpan interval, Function<double> getValue)
        {
            RollingAverage average = new RollingAverage(timerSpan, interval, getValue);
            average.Register();
            return average;
        }

        public static RollingAverage Create(TimeSpan timerSpan, TimeSpan interval, Func<double> getValue, Func<double> getTotal)
        {
            WeightedRollingAverage average = new WeightedRollingAverage(timerSpan, interval, getValue, getTotal);
            average.Register();
            return average;
        }

        /// <summary>
        /// The first instance for a period creates its list and a timer that first fires one period
        /// later and then every period. The lookup lock is released before the list lock, which is
        /// the same lock TimerCallback holds while sampling.
        /// </summary>
        protected void Register()
        {
            List<RollingAverage> slidingValues;
            lock (_intervalsLookup)
            {
                if (!_intervalsLookup.TryGetValue(_timerSpan, out slidingValues))
                {
                    slidingValues = new List<RollingAverage>();
                    _intervalsLookup.Add(_timerSpan, slidingValues);

                    Timer timer = new Timer(state => TimerCallback(state as List<RollingAverage>), slidingValues, _timerSpan, _timerSpan);
                    _timers.Add(timer);
                }
            }
            lock (slidingValues)
            {
                slidingValues.Add(this);
            }
        }
        // ReSharper disable once SuggestBaseTypeForParameter
        private static void TimerCallback(List<RollingAverage> slidingValues)
        {
            if (slidingValues == null) return;

            lock (slidingValues)
                foreach (var slidingValue in slidingValues)
                {
                    // A failing sample is logged and skipped, so the other averages on this timer
                    // still record.
                    try
                    {
                        slidingValue.Record();
                    }
                    catch (Exception ex)
                    {
                        GeoStreamSettings.GeoStreamLog.LogException(ex);
                    }
                }
        }
        internal virtual double ReadValue() { return _getValueFunc(); }

        public void Record()
        {
            Prune();
            // The value is read outside the instance lock, so a slow delegate does not block
            // readers.
            var value = CreateSample();
            lock (_thisLock)
            {
                _values.Enqueue(value);
            }
        }

        protected virtual ISample CreateSample()
        {
            double val = ReadValue();
            var date = DateTime.UtcNow;
            return new Sample { Value = val, Time = date };
        }

        public virtual double GetAverage( TimeSpan? interval = null)
        {
            Prune();

            double sum = 0;
            double count = 0;
            // With no interval every retained sample counts; otherwise only samples strictly newer
            // than now minus the interval count.
            var minDate = interval == null ? DateTime.MinValue : DateTime.UtcNow - interval.Value;
            lock (_thisLock)
            {
                if (_values.Count > 0)
                {
                    foreach (var val in _values)
                    {
                        if (val.Time > minDate)
                        {
                            sum += val.Value;
                            count += val.Total;
                        }
                    }
                }
                // The divisor is the summed Total, not the sample count: plain samples 2 and 4,
                // each with Total 1, give 6 / 2 = 3. An empty window returns 0.
                return count == 0 ? 0 : sum / count;
            }
        }

        internal virtual void Prune()
        {
            var oldestDate = DateTime.UtcNow - _interval;
            lock (_thisLock)
            {
                // Samples are stamped with the current time as they are queued, so the queue is
                // oldest first and the loop can stop at the first sample within the interval.
                while ( _values.Count > 0 && _values.Peek().Time < oldestDate)
                {
                    _values.Dequeue();
                }
            }
        }
        protected interface ISample
        {
            DateTime Time { get; set; }
            double Value { get; }
            double Total { get; }
        }

        private struct Sample : ISample
        {
            private DateTime _time;
            private double _value;
            public DateTime Time
            {
                get { return _time; }
                set { _time = value; }
            }
            public double Value
            {
                get { return _value; }
                set { _value = value; }
            }
            /// <summary>
            /// Each plain sample counts once in the divisor.
            /// </summary>
            public double Total { get { return 1; } }
        }
    }
}
