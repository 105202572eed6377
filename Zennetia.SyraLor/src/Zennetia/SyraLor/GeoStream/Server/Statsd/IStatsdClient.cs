using System;

namespace Zennetia.SyraLor.GeoStream.Server.Statsd
{
    /// <summary>
    /// Collects timings and counters; nothing goes out until Send is called.
    /// </summary>
    public interface IStatsdClient
    {
        /// <summary>
        /// Adds a number to be used for calculating an average and percentiles for a given key
        /// </summary>
        /// <param name="statsdKey">Key we calculate the numbers for</param>
        /// <param name="duration">Number for the key - 1 ms precision</param>
        /// <seealso cref="http://statsd.readthedocs.org/en/v0.5.4/types.html#timing"/>
        void AddTiming(string statsdKey, TimeSpan duration);

        /// <summary>
        /// Increments the count for a stat
        /// if the key doesn't exist, it will be created
        /// </summary>
        /// <param name="statsdKey">A string key that's used to refer to the stat.</param>
        /// <seealso cref="http://statsd.readthedocs.org/en/v0.5.4/types.html#counting"/>
        void IncreaseCounter(string statsdKey);

        /// <summary>
        /// Triggers the actual sending of the data.
        /// </summary>
        void Send();
    }
}
