/*
 * Implements the worker-pool statistics interface with methods that discard every call, so callers
 * can record without checking for a recorder.
 */
using System;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	internal class NullWorkerPoolStatsRecorder : IWorkerPoolStatsRecorder
	{
		public NullWorkerPoolStatsRecorder()
		{
		}

		public void TaskDequeued(string workerPoolName, TimeSpan timeSpentInQueue)
		{
		}

		public void UtilizationSampled(string workerPoolName, double utilizationPercentage)
		{
		}
	}
}
