using System;
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// A queued unit of work in a worker pool. The pool calls StartTimer; the creator calls
    /// StartService. Those two calls set PoolTime and ServiceTime.
    /// </summary>
    public interface IWorkerPoolTask : IFailable
    {
        /// <summary>
        /// Denotes the unique identifying key for this request tracking.
        /// </summary>
        string RequestKey { get; }

        /// <summary>
        /// Current status of the task, used to determine time to completion. This value
        /// should be set by the DoJob method.
        /// </summary>
        RequestStatus Status { get; set; }

        /// <summary>
        /// Does the work to complete this task.
        /// </summary>
        void DoJob();

        /// <summary>
        /// Cleans up any resources used to complete this task.
        /// </summary>
        void Cleanup();

        /// <summary>
        /// A logger that can used to log details of this task.
        /// </summary>
        ILogger Logger { get; }

        /// <summary>
        /// Start the task timer. This should always be called by the threadpool and not
        /// called by posters to threadpools.
        /// </summary>
        void StartTimer();

        /// <summary>
        /// The type of pool that is currently executing this task.
        /// </summary>
        WorkerPoolType WorkerPoolType { get; set; }

        /// <summary>
        /// TIme that this task was queued in a threadpool.
        /// </summary>
        DateTime QueuedTime { get; }

        /// <summary>
        /// Time that this task actually started execution in a threadpool.
        /// </summary>
        DateTime PoolTime { get; }

        /// <summary>
        /// Time that the request for this task originated
        /// </summary>
        DateTime ServiceTime { get; }

        /// <summary>
        /// Returns the amount of time this task should continue to stay in the thread queue
        /// before being cancelled and advancing to other requests that haven't yet timedout.
        /// </summary>
        TimeSpan GetEstimatedTimeRemaining();

        /// <summary>
        /// Start the task timer. This should always be called by the "caller", as in the object
        /// that instantiated this object, and not a threadpool.
        /// </summary>
        void StartService();

        /// <summary>
        /// The timeout that this queue should wait before assuming the task dead in queue and
        /// replacing it with another task.
        /// </summary>
        TimeSpan QueueTimeout { get; }

        /// <summary>
        /// Called once the task has completed run, whether successfully or not
        /// </summary>
        void OnRunComplete();
    }
}
