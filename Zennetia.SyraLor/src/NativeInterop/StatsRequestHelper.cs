/*
 * Builds statistics cache keys. Each Collation value is read as a number of minutes, and a range
 * becomes one key per period step, optionally tagged with a server.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using static Zennetia.SyraLor.GeoStream.Server.Statistics;

namespace NativeInterop
{
	internal static class StatsRequestHelper
	{
		internal static List<StatisticsCacheKey> BuildStatsRange(DateTime start, DateTime end, Collation collation, string server)
		{

			var newRecords = new List<StatisticsCacheKey>();
			// The end is exclusive: from 00:00 to 00:30 with a 10-minute collation, the keys are
			// 00:00, 00:10 and 00:20.
			for (var date = start; date < end; date = date.AddMinutes((int)collation))
			{
				var newRecord = CreateStatsRequest(date, collation, server);
				newRecords.Add(newRecord);
			}
			return newRecords;
		}

		internal static StatisticsCacheKey CreateStatsRequest(DateTime date, Collation collation)
		{
			return CreateStatsRequest(date, collation, null);
		}

		internal static StatisticsCacheKey CreatePreviousStatsRequest(DateTime theTime, Collation collation)
		{
			// Moves back one collation period, so 12:30 with a 15-minute collation yields the key
			// for 12:15.
			return CreateStatsRequest(theTime.AddMinutes(-1 * (int)collation), collation);
		}

		internal static StatisticsCacheKey CreateStatsRequest(DateTime date, Collation collation, string server)
		{
			var timePeriodToRequestStatsFor = new StatisticsCacheKey(date, collation);
			timePeriodToRequestStatsFor.Server = server;

			return timePeriodToRequestStatsFor;
		}

		internal static int ToIntervalCount(int minutes)
		{
			// Clamps to 5 to 1440 minutes and counts five-minute intervals: 2 gives 1, 17 gives 3,
			// and 3000 gives 288.
			var clampedMinutes = (int)MathUtil.Clamp(minutes, 5, 1440);
			return clampedMinutes / 5;
		}
	}
}
