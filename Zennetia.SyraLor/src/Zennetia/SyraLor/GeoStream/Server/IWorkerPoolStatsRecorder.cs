/*
 * Records, per named pool, how long each task waited in the queue and sampled utilization
 * percentages.
 */
using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface IWorkerPoolStatsRecorder
    {
        void TaskDequeued(string workerPoolName, TimeSpan timeSpentInQueue);
        void UtilizationSampled(string workerPoolName, double utilizationPercentage);
    }
}
