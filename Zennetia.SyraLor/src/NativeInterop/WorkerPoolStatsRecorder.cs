/*
 * Reports worker-pool events to GeoStreamStatistics, keyed by the pool's name, with queue waits
 * recorded as times and utilization samples as percentages.
 */
using System;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	internal class WorkerPoolStatsRecorder : IWorkerPoolStatsRecorder
	{
		public WorkerPoolStatsRecorder()
		{
		}

		public void TaskDequeued(string workerPoolName, TimeSpan timeSpentInQueue)
		{
			GeoStreamStatistics.RecordPrefixTime(workerPoolName, timeSpentInQueue);
		}

		public void UtilizationSampled(string workerPoolName, double utilizationPercentage)
		{
			GeoStreamStatistics.RecordPercentage(workerPoolName, utilizationPercentage);
		}
	}
}
