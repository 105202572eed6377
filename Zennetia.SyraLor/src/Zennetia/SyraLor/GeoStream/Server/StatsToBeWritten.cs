/*
 * Holds a batch of named statistic values with the time they belong to, plus a flag that marks
 * that time as artificial.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public class StatsToBeWritten
	{
		public Dictionary<string, double> Stats;
		public DateTime Timestamp;
		public bool HasArtificialTimestamp;

		internal StatsToBeWritten(Dictionary<string, double> statsPassedToGenericList, DateTime requestTime, bool artificialTimeStamp)
		{
			Stats = statsPassedToGenericList;
			Timestamp = requestTime;
			HasArtificialTimestamp = artificialTimeStamp;
		}
	}
}
