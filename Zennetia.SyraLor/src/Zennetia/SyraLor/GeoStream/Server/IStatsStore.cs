using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Abstracts the necessary functionality from a stat store (currently SimpleDB or MongoDB)
    /// </summary>
    public interface IStatsStore
    {
        /// <summary> The maximum interval, in seconds, this store can support. If a bigger
        /// interval is needed, the stat store will be switched.
        /// </summary>
        TimeSpan GetMaxIntervalSize();

        /// <summary> The minimum interval, in seconds, this store supports. If a user asks
        /// for a smaller interval than this, the interval will be increased to
        /// this value.
        /// </summary>
        TimeSpan GetMinIntervalSize();

        /// <summary> The name of this store.
        /// </summary>
        string Name { get; }

        /// <summary> Write a number of statistics into the store.
        /// </summary>
        /// <param name="statsWrites">The stats to write.</param>
        void WriteStats(List<StatsToBeWritten> statsWrites);

        /// <summary> Read a number of statistics from the store.
        /// </summary>
        /// <param name="stats"> The statistics to read.
        /// </param>
        /// <param name="start"> The start of the period of time we want.
        /// </param>
        /// <param name="end"> The end of the period of time we want.
        /// </param>
        /// <param name="intervalSize"> The time span (in seconds) of each individual statistic block.
        /// </param> 
        /// <param name="server"> The server from which we want the stats
        /// </param> 
        /// <returns> The statistics being read.
        /// </returns>
        List<StatBlock> GetStats(List<StatView> stats, DateTime start, DateTime end, int intervalSize, string server);


        /// <summary> Reports all of the server ids that have data within the given time frame
        /// </summary>
        /// <param name="start">The start of the period we want</param>
        /// <param name="end">The end of the period we want</param>
        /// <returns>A list of all of the server id strings</returns>
        List<string> GetServerIds(DateTime start, DateTime end);

        /// <summary>
        /// Get a list of running server URLs
        /// </summary>
        List<string> GetRunningServerUrls();

        /// <summary>
        /// Sets the record names this store should keep statistics for.
        /// </summary>
        void SetRecordStats(List<string> records);
    }
}
