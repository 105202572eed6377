/*
 * Bundles delegates for reading, writing and listing statistics, so callers work through handlers
 * instead of a concrete store. The FileStatsStore constructor wires each handler to the matching
 * store method and copies the store's name, refresh interval, lifetime and backend. The
 * parameterless constructor leaves every handler null until code in the assembly assigns one
 * through the internal setters.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	internal class StatsActions
	{
		public delegate List<StatBlock> GetStatsHandler(List<StatView> statViews, DateTime start, DateTime end, DateTime requestTime, int intervalSize, string server);

		public delegate Dictionary<string, string> GetServersHandler(DateTime start, DateTime end, DateTime requestTime);

		public delegate void WriteStatsHandler(StatBlock[] statsToWrite, int currentIndex, int lastIndex, DateTime writeTime);

		public delegate List<string> GetRunningServerUrlsHandler();

		public delegate void SetRecordStatsHandler(List<string> statRecords);

		public string ServerName;

		public TimeSpan CacheMaxAge;

		public TimeSpan CacheExpiry;

		internal StatisticsStoreBase ServerGroup;

		public StatsActions() { }

		public StatsActions(FileStatsStore statsProvider)
		{
			ServerName = statsProvider.Name;
			// The cache expiry comes from the store's refresh interval, and the max age comes from
			// its lifetime.
			CacheExpiry = statsProvider.GetRefreshInterval();
			CacheMaxAge = statsProvider.GetStoreLifetime();

			GetStatsAction =
				delegate(List<StatView> statViews, DateTime start, DateTime end, DateTime requestTime, int intervalSize, string server)
					{
						return statsProvider.GetStatsForRange(statViews, start, end, requestTime, intervalSize, server);
					};

			// lastIndex is accepted to match the delegate signature but is not passed to
			// SaveStats.
			WriteStatsAction = delegate(StatBlock[] statsToWrite, int currentIndex, int lastIndex, DateTime writeTime)
			{
				statsProvider.SaveStats(statsToWrite, currentIndex, writeTime);
			};

			GetServersAction = delegate(DateTime start, DateTime end, DateTime requestTime)
			{
				return statsProvider.GetStatsDictionary(start, end, requestTime);
			};

			GetRunningServerUrlsAction = delegate
			{
				return statsProvider.GetAvailableServers();
			};

			// Exposes the store's backend so callers can reach the server group directly.
			ServerGroup = statsProvider.backend;

			SetRecordStatsAction = delegate(List<string> statRecords)
			{
				statsProvider.SetStatNames(statRecords);
			};
		}

		public GetStatsHandler GetStatsAction { get; internal set; }

		public WriteStatsHandler WriteStatsAction { get; internal set; }

		public GetServersHandler GetServersAction { get; internal set; }

		public SetRecordStatsHandler SetRecordStatsAction { get; internal set; }

		public GetRunningServerUrlsHandler GetRunningServerUrlsAction { get; internal set; }
	}
}
