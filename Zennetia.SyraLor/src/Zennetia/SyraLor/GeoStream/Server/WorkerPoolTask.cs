using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public abstract class WorkerPoolTask : IWorkerPoolTask, IFailable
    {
        private readonly object _sync = new object(); // Timeout event lock
        private bool _serviceStarted;

        private WorkerPoolType _workerPoolType;
        // ReSharper disable UnusedField.Compiler
        private Thread _runningThread;
        // ReSharper restore UnusedField.Compiler
        private System.Timers.Timer _timer;

        private DateTime _serviceTime;
        private DateTime _poolTime;
        private DateTime _queuedTime;

        /// <summary>
        /// This is the minimum number of completed runs of a type before their average replaces
        /// DefaultExecutionEstimate.
        /// </summary>
        private const int HistoryMinimumCount = 5;
        private RequestStatus _status;
        private ILogger _logger;
        private TimeSpan _queueTimeout;

        // Members for Avergae Timeout Period Dictionary
        private static Dictionary<string, TimeSpan> _estimatedTimeSum = new Dictionary<string, TimeSpan>();
        /// <summary>
        /// These dictionaries are static and shared by all task types, keyed by type name. Access
        /// goes through _estimatedTimeSync.
        /// </summary>
        private static Dictionary<string, int> _estimatedTimeCount = new Dictionary<string, int>();

        static readonly object _estimatedTimeSync = new object();
        private readonly EventWaitHandle _poolTimeWaiter = new AutoResetEvent(false);

        /// <summary>
        /// Initialises a new instance of the WorkerPoolTask class. 
        /// Threads are not started.
        /// This constructor is public as a subclass may want to publically expose a Start method.
        /// </summary>
        /// <param name="workerPoolType">Workerpool type to add to</param>
        /// <param name="logger">logger to use</param>
        /// <param name="queueTimeout">timespan to wait for queuing before timeout</param>
        public WorkerPoolTask(WorkerPoolType workerPoolType, ILogger logger, TimeSpan queueTimeout)
            : this(workerPoolType, logger, queueTimeout, TimeSpan.Zero) { }
        internal readonly TimeSpan DefaultExecutionEstimate = new TimeSpan(0, 0, 1);

        internal WorkerPoolTask(WorkerPoolType workerPoolType, ILogger logger, TimeSpan queueTimeout, TimeSpan defaultRunPeriod)
        {
            _workerPoolType = workerPoolType;
            QueueTimeout = queueTimeout;
            // When no logger is given, the shared service log is used.
            Logger = logger ?? GeoStreamSettings.GeoStreamLog;
            Status = RequestStatus.Queued;
            // A zero defaultRunPeriod keeps the one-second default estimate.
            if (defaultRunPeriod != TimeSpan.Zero)
            {
                DefaultExecutionEstimate = defaultRunPeriod;
            }
            QueuedTime = DateTime.UtcNow;
            // The thread is only created here. StartService starts it.
            _runningThread = GBThread.CreateThread(RunThread, Repository.CurrentThreadRepository, "WorkerPool Thread", ThreadPriority.Normal);
        }

        /// <summary>
        /// Starts the timer that generates the timeout event if the startService is not called
        /// at the specified time
        /// </summary>
        public void StartTimer()
        {
            // A zero QueueTimeout means no timer is created, so the task never times out while
            // queued.
            if (QueueTimeout != TimeSpan.Zero)
            {
                _timer = new System.Timers.Timer(QueueTimeout.TotalMilliseconds);
                _timer.Elapsed += TimedEvent;
                _timer.Start();
            }
        }

        /// <summary>
        /// Workerpool this task is currently added to (that we've been moved to)
        /// </summary>
        public WorkerPoolType WorkerPoolType
        {
            get { return _workerPoolType; }
            set
            {
                if (_workerPoolType != value)
                {
                    WorkerPoolType oldValue = _workerPoolType;
                    _workerPoolType = value;
                    WorkerPool.RequeueTask(this, oldValue);
                    // This blocks the caller until StartService is called again for this task,
                    // which signals the waiter once the requeued task is picked up. PoolTime is
                    // then reset, so timing restarts in the new pool.
                    _poolTimeWaiter.WaitOne();
                    PoolTime = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Public interface to start servicing task
        /// </summary>
        public virtual void StartService()
        {
            // The queue timer is stopped first, so a task that has been picked up is no longer
            // culled for queue timeout.
            StopTimer();
            // The run thread is started at most once per task, because a Thread cannot be
            // restarted.
            if (!_serviceStarted)
            {
                ServiceTime = DateTime.UtcNow;
                PoolTime = ServiceTime;
                _serviceStarted = true;
                _runningThread.Start();
                return;
            }
            // A second StartService call can only come after a requeue. It releases the thread
            // waiting in the WorkerPoolType setter instead of starting the run thread again.
            _poolTimeWaiter.Set();
        }

        /// <summary>
        /// Thread execution method
        /// </summary>
        private void RunThread()
        {
            try
            {
                WorkerPool.CurrentTask = this;
                // The worker thread's repository is set to the unconfigured instance before DoJob
                // runs.
                Repository.CurrentThreadRepository = UnconfiguredRepository.Instance;
                DoJob();

            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            {
                // Cleanup always runs here, even if DoJob throws. The task is removed from the
                // pool and its duration is recorded after failures as well as successes.
                CleanupTask();
                WorkerPool.CurrentTask = null;
                WorkerPool.RemoveTask(this);
                // Failed runs also add to the per-type average, measured from the last pool entry.
                RecordRunDuration(DateTime.UtcNow - PoolTime);
            }
        }

        internal void StopTimer()
        {
            if (QueueTimeout != TimeSpan.Zero)
            {
                // The lock keeps this method and the timer callback's cull path from disposing the
                // timer at the same time. The null check makes repeated calls harmless.
                lock (_sync)
                {
                    if (_timer != null)
                    {
                        _timer.Stop();
                        _timer.Dispose();
                        _timer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Cull this task now
        /// </summary>
        protected virtual void Cull()
        {
            // Cull runs on a timer thread, so cleanup may happen here as well as in RunThread if
            // the task was already started.
            StopTimer();
            CleanupTask();
            WorkerPool.AbortTimedOutTask(this);
        }

        /// <summary>
        /// Run cleanup
        /// </summary>
        private void CleanupTask()
        {
            try
            {
                Cleanup();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// The time when serving of this task started
        /// </summary>
        public DateTime ServiceTime
        {
            get { return _serviceTime; }
            protected set { _serviceTime = value; }
        }

        /// <summary>
        /// The time when this task was last added to a workerpool
        /// </summary>
        public DateTime PoolTime
        {
            get { return _poolTime; }
            protected set { _poolTime = value; }
        }

        /// <summary>
        /// The time when this task was queued
        /// </summary>
        public DateTime QueuedTime
        {
            get { return _queuedTime; }
            protected set { _queuedTime = value; }
        }

        /// <summary>
        /// Get the estimated remaining time to service this task.
        /// If the task is not yet in progress, this value will be the average
        /// time to complete a task of this type.
        /// If the task is in progress,
        /// until the task is more than half the average time to execute, the time will be the average time minus the time spent
        /// executing. 
        /// Once the task is more than half the average time to execute (and less than 1.5x the average time), then
        /// a calculated advancing value starting with the average time for total completion and ending with
        /// the calculated time to date, advancing with the length of time it is in
        /// the running state.  
        /// Once it is more than 1.5x the average time, then this returns the estimated
        /// time to DAte value and does not continue to grow
        /// </summary>
        public TimeSpan GetEstimatedTimeRemaining()
        {
            if (_serviceStarted)
            {
                return GetEstimatedTimeRemainingForInProgressTask();
            }
            return GetEstimatedTotalExecutionTime();
        }

        /// <summary>
        /// Estimate how long the tasks should take
        /// </summary>
        protected TimeSpan GetEstimatedTimeRemainingForInProgressTask()
        {
            // Elapsed time is measured from PoolTime, not ServiceTime, so a move to another pool
            // via WorkerPoolType restarts the clock for both the estimate and the recorded run
            // interval.
            TimeSpan timespan = DateTime.UtcNow - PoolTime;
            TimeSpan estimatedTotalTime = GetEstimatedTotalExecutionTime();
            double durationFactor = timespan.TotalMilliseconds / estimatedTotalTime.TotalMilliseconds;
            if (durationFactor < 0.5)
            {
                // Below half the estimate this is simply what is left of it. At 300 ms into a 1000
                // ms estimate it returns 700 ms.
                return estimatedTotalTime - timespan;
            }
            // Past 1.5 times the estimate, the elapsed time itself is returned, so the value keeps
            // climbing with wall-clock time.
            if (durationFactor > 1.5)
            {
                return timespan;
            }
            // Between 0.5 and 1.5 of the estimate, this blends the two values with a weight that
            // climbs from 0 to 1. With an estimate of 1000 ms and 1000 ms elapsed, factor is 0.5
            // and the result is 0.5*1000 + 0.5*0 = 500 ms. At 1400 ms elapsed, factor is 0.9 and
            // the result is 0.9*1400 + 0.1*(-400) = 1220 ms.
            double factor = durationFactor - 0.5;
            return TimeSpan.FromMilliseconds(factor * timespan.TotalMilliseconds + (1 - factor) * (estimatedTotalTime - timespan).TotalMilliseconds);
        }

        /// <summary>
        /// Estimate how long the tasks should take
        /// </summary>
        protected TimeSpan GetEstimatedTotalExecutionTime()
        {
            string key = CalcKey;
            TimeSpan runPeriod;
            lock (_estimatedTimeSync)
            {
                int estimatedTimeCount = _estimatedTimeCount.ContainsKey(key) ? _estimatedTimeCount[key] : 0;

                // Averages from fewer than five completed runs are ignored, so a few outliers
                // cannot skew early estimates. The count is checked first, so the sum is only read
                // once it is known to exist.
                if (estimatedTimeCount >= HistoryMinimumCount)
                {
                    runPeriod = _estimatedTimeSum[key];
                    // This is an integer tick average. A sum of 5 s over 5 runs gives 1 s.
                    runPeriod = new TimeSpan(runPeriod.Ticks / estimatedTimeCount);
                }
                else
                {
                    runPeriod = DefaultExecutionEstimate;
                }
            }
            return runPeriod;
        }

        private string CalcKey
        {
            get
            {
                // Statistics are kept per concrete runtime type, so each subclass has its own
                // average.
                return GetType().ToString();
            }
        }

        /// <summary>
        /// Adds one run, from task pickup from the workerpool to the time of completion of all
        /// processing, to the figures the average run time is taken from.
        /// </summary>
        private void RecordRunDuration(TimeSpan runDuration)
        {
            string key = CalcKey;
            lock (_estimatedTimeSync)
            {
                // Both dictionaries are initialised together, so they always hold the same keys.
                if (!_estimatedTimeSum.ContainsKey(key) || !_estimatedTimeCount.ContainsKey(key))
                {
                    _estimatedTimeSum[key] = TimeSpan.Zero;
                    _estimatedTimeCount[key] = 0;
                }
                _estimatedTimeSum[key] += runDuration;
                _estimatedTimeCount[key]++;
            }
        }

        /// <summary>
        /// This clears the history for every type, so estimates fall back to the default until five
        /// new runs complete.
        /// </summary>
        internal static void ResetExecutionStats()
        {
            lock (_estimatedTimeSync)
            {
                _estimatedTimeSum.Clear();
                _estimatedTimeCount.Clear();
            }
        }

        /// <summary>
        /// The status of this task for the pending request
        /// </summary>
        public RequestStatus Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Logger to use for this task
        /// </summary>
        public ILogger Logger
        {
            get { return _logger; }
            private set { _logger = value; }
        }

        /// <summary>
        /// Queue timeout to use for this task
        /// </summary>
        public TimeSpan QueueTimeout
        {
            get
            {
                return _queueTimeout;
            }

            internal set
            {
                _queueTimeout = value;
            }
        }

        /// <summary>
        /// On run complete, return back result information.
        /// </summary>
        public virtual void OnRunComplete()
        {
        }

        /// <summary>
        /// Fail the task during processing, logging an error
        /// </summary>
        /// <param name="message">error message</param>
        public virtual void Fail(string message)
        {
            Logger.Error(message);
        }

        /// <summary>
        /// Fail the task during processing, logging an error
        /// </summary>
        /// <param name="message">error message</param>
        /// <param name="errorCode">errorcode to submit</param>
        public virtual void Fail(string message, int errorCode)
        {
            Fail(message);
        }

        /// <summary>
        /// Cleanup any resources used in the task
        /// </summary>
        public virtual void Cleanup()
        {}

        /// <summary>
        /// DoJob method to run the real work on threads
        /// </summary>
        public abstract void DoJob();

        /// <summary>
        /// Key defining if this job can be merged
        /// </summary>
        public abstract string RequestKey { get; }

        private void TimedEvent(object sender, ElapsedEventArgs e)
        {
            Cull();
        }
    }
}
