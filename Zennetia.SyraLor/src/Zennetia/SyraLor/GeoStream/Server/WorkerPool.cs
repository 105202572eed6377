/*
 * Admits worker tasks into per-type pools, each of which caps the number of running tasks and
 * holds three waiting queues: normal, background and seeding. Static entry points take a global
 * lock, record each admitted request key in a shared dictionary, and pass the task to its pool.
 * The pool starts the task at once if a slot is free, or queues it, and rejects it with a busy
 * exception when a size or estimated-wait limit is exceeded. Removing a task frees its slot and
 * starts the next normal task, then the next background task, and only when both queues are empty
 * a seeding task from any pool, subject to a cross-pool active limit. A registered provider
 * refills seeding queues asynchronously with exponential backoff on failure, while rolling
 * averages sample waits, utilization and rejections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Instances are created only by the static constructor, one per WorkerPoolType, and are
    /// reached through GetWorkerPool or the static methods. Per-pool state is guarded by PoolLock.
    /// </summary>
    public class WorkerPool
    {
        /// <summary>
        /// Guards the static dictionaries. In the static entry points it is taken before any pool's
        /// PoolLock; keep that order when adding code that needs both locks.
        /// </summary>
        private static readonly object TaskListLock = new object();

        /// <summary>
        /// Guards this pool's active list and its three queues. Monitor locks are re-entrant on one
        /// thread, so helpers such as StartTaskService can lock again while a caller already holds
        /// the lock.
        /// </summary>
        private readonly object PoolLock = new object();

        /// <summary>
        /// Used only for the wait-intensive pool. The work-intensive pool defaults to the CPU
        /// count, with a floor of four.
        /// </summary>
        private const int DefaultMaxActiveTasks = 16;
        /// <summary>
        /// Zero means the seeding queue has no size limit, both in AddToQueue and in
        /// ShouldAttemptToSeed.
        /// </summary>
        private const int DefaultMaxSeedingQueueSize = 0;

        private const int DefaultMaxQueueSize = 10;

        /// <summary>
        /// In seconds. Zero turns off the estimated-wait check in AddToQueue.
        /// </summary>
        private const int DefaultMaxQueueTime = 0;
        private const int DefaultMaxBackgroundQueueSize = 40;
        /// <summary>
        /// With the default of one, a seeding task starts only while no task is active in any pool
        /// (see CanProcessMore).
        /// </summary>
        private const int DefaultMaxActiveTasksToSeed = 1;

        private static readonly Dictionary<WorkerPoolType, WorkerPool> PoolsByType;

        /// <summary>
        /// Keyed by RequestKey. Holds each task admitted through the static add methods, whether
        /// running or waiting, until RemoveTask drops it, and is used to refuse duplicates.
        /// </summary>
        private static readonly Dictionary<string, IWorkerPoolTask> QueuedTasks;
        /// <summary>
        /// Holds the keys of tasks waiting in some pool's seeding queue. TryAddTask uses it to pull
        /// such a task out so it can run on demand.
        /// </summary>
        private static readonly Dictionary<string, IWorkerPoolTask> QueuedSeedingTasks; 

        /// <summary>
        /// Each thread has its own value, which is null until it is set on that thread.
        /// DoForCurrentTask reads it for the calling thread only.
        /// </summary>
        [ThreadStatic]
        public static IWorkerPoolTask CurrentTask;

        private static IWorkerPoolStatsRecorder CurrentStatsRecorder;

        internal static readonly TimeSpan ShortWindow;

        internal static readonly TimeSpan LongWindow;

        /// <summary>
        /// Sixty seconds divided by the five-second short window, so 12. TakeRejectionsPerMinute
        /// multiplies a count by it.
        /// </summary>
        internal static readonly double perMinuteFactor;

        internal readonly RollingAverage maxQueueTimeMetric;
        internal readonly RollingAverage maxActiveTaskTime;
        internal readonly RollingAverage maxBackgroundQueueTime;
        internal readonly RollingAverage totalQueueTime;
        internal readonly RollingAverage totalBackgroundQueueTime;
        internal readonly RollingAverage totalActiveTaskTime;
        internal readonly RollingAverage averageActiveTaskTime;
        internal readonly RollingAverage averageQueueTime;
        internal readonly RollingAverage timeToStartNewTask;
        internal readonly RollingAverage rejectionsPerMinute;
        internal readonly RollingAverage rejectionRate;
        internal readonly RollingAverage activeUtilization;
        internal readonly RollingAverage queueUtilization;
        internal readonly RollingAverage availableActiveSlots;
        internal readonly RollingAverage availableQueueSlots;
        internal readonly RollingAverage activeTaskCountMetric;
        internal readonly RollingAverage queuedTaskCountMetric;

        /// <summary>
        /// Tasks currently running. Its count compared with MaxActiveTasks decides whether a new
        /// task starts or is queued.
        /// </summary>
        private readonly List<IWorkerPoolTask> ActiveTasks;
        private readonly TaskQueue<IWorkerPoolTask> QueuedNormalTasks;
        private readonly TaskQueue<IWorkerPoolTask> QueuedBackgroundTasks;
        private readonly TaskQueue<IWorkerPoolTask> SeedingQueueTasks;

        /// <summary>
        /// RejectCount and RequestRejectCount rise together on each rejection but are reset by
        /// different readers, so the per-minute metric and the rate metric each see every
        /// rejection.
        /// </summary>
        private int RejectCount;
        private int RequestRejectCount;
        /// <summary>
        /// Counts normal and background admissions only. Seeding adds use the Add overload that
        /// does not increment it.
        /// </summary>
        private int RequestCount;

        /// <summary>
        /// Set by RegisterSeedingRequestProvider. TrySeed may invoke it when it dequeues a seeding
        /// task from this pool.
        /// </summary>
        private Action SeedAction;
        private readonly object SeedingLock = new object();
        /// <summary>
        /// Set to false once ShouldAttemptToSeed finds no room and the refill loop stops. While a
        /// refill pass runs or waits for a retry it stays true, so TrySeed restarts the loop only
        /// after it has stopped.
        /// </summary>
        private bool SeedPermission;

        static WorkerPool()
        {
            PoolsByType = new Dictionary<WorkerPoolType, WorkerPool>();
            QueuedTasks = new Dictionary<string, IWorkerPoolTask>();
            QueuedSeedingTasks = new Dictionary<string, IWorkerPoolTask>();

            // Both windows are passed to every RollingAverage this class creates.
            ShortWindow = TimeSpan.FromSeconds(5);
            LongWindow = TimeSpan.FromMinutes(15);
            perMinuteFactor = TimeSpan.FromMinutes(1).TotalSeconds / ShortWindow.TotalSeconds;
            // A no-op recorder is installed before any pool exists, so stats calls have a recorder
            // before Init is called.
            StatsRecorder = new NullWorkerPoolStatsRecorder();

            // Reads the processor count from the environment; int.Parse throws if the variable is
            // absent or not a number, failing type initialization.
            var numCpuCores = int.Parse(Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS"));

            // Floor of four: two cores gives 4, and eight cores gives 8.
            var defaultCores = Math.Max(4, numCpuCores);

            // Each limit comes from settings keyed by the type's name, falling back to the default
            // passed in.
            int maxActiveWorkIntensive = GetMaxActiveTasks(WorkerPoolType.WorkIntensive, defaultCores);
            int maxActiveWaitIntensive = GetMaxActiveTasks(WorkerPoolType.WaitIntensive, DefaultMaxActiveTasks);

            int queueWorkIntensive = GetMaxQueueSize(WorkerPoolType.WorkIntensive, DefaultMaxQueueSize);
            int queueWaitIntensive = GetMaxQueueSize(WorkerPoolType.WaitIntensive, DefaultMaxQueueSize);

            int queueTimeWorkIntensive = GetMaxQueueTime(WorkerPoolType.WorkIntensive, DefaultMaxQueueTime);
            int queueTimeWaitIntensive = GetMaxQueueTime(WorkerPoolType.WaitIntensive, DefaultMaxQueueTime);

            int queueBackgroundWorkIntensive = GetMaxBackgroundQueueSize(WorkerPoolType.WorkIntensive,
                                                                          DefaultMaxBackgroundQueueSize);
            int queueBackgroundWaitIntensive = GetMaxBackgroundQueueSize(WorkerPoolType.WaitIntensive,
                                                                          DefaultMaxBackgroundQueueSize);

            int queueSeedingWorkIntensive = GetMaxSeedingQueueSize(WorkerPoolType.WorkIntensive,
                            DefaultMaxSeedingQueueSize);
            int queueSeedingWaitIntensive = GetMaxSeedingQueueSize(WorkerPoolType.WaitIntensive, DefaultMaxSeedingQueueSize);

            int maxActiveTasksToSeedWorkIntensive = GetMaxActiveTasksToSeed(WorkerPoolType.WorkIntensive, DefaultMaxActiveTasksToSeed);
            int maxActiveTasksToSeedWaitIntensive = GetMaxActiveTasksToSeed(WorkerPoolType.WaitIntensive, DefaultMaxActiveTasksToSeed);

            // Both pools are built here and nowhere else, so PoolsByType holds exactly these two
            // keys.
            SetupWorkerPool(WorkerPoolType.WorkIntensive, maxActiveWorkIntensive, queueWorkIntensive, queueTimeWorkIntensive, queueBackgroundWorkIntensive, queueSeedingWorkIntensive, maxActiveTasksToSeedWorkIntensive);
            SetupWorkerPool(WorkerPoolType.WaitIntensive, maxActiveWaitIntensive, queueWaitIntensive, queueTimeWaitIntensive, queueBackgroundWaitIntensive, queueSeedingWaitIntensive, maxActiveTasksToSeedWaitIntensive);
        }

        /// <summary>
        /// Stores the limits and creates empty queues. It then builds every metric from delegates
        /// bound to this instance, so each pool samples only its own state.
        /// </summary>
        private WorkerPool(string name, int maxActiveTasks, int maxQueueSize, int maxQueueTime,
                           int maxBackgroundQueueSize, int maxSeedingQueueSize, int maxActiveTasksToSeed)
        {
            Name = name;
            MaxQueueSize = maxQueueSize;
            MaxQueueTime = maxQueueTime;
            MaxActiveTasks = maxActiveTasks;
            MaxBackgroundQueueSize = maxBackgroundQueueSize;
            MaxSeedingQueueSize = maxSeedingQueueSize;
            MaxActiveTasksToSeed = maxActiveTasksToSeed;

            ActiveTasks = new List<IWorkerPoolTask>();
            QueuedNormalTasks = new TaskQueue<IWorkerPoolTask>();
            QueuedBackgroundTasks = new TaskQueue<IWorkerPoolTask>();
            SeedingQueueTasks = new TaskQueue<IWorkerPoolTask>();

            maxActiveTaskTime = GetTaskBasedTimeStat(GetMaxActiveTaskTime);
            maxQueueTimeMetric = GetTaskBasedTimeStat(GetNormalQueueWaitTime);
            maxBackgroundQueueTime = GetTaskBasedTimeStat(GetBackgroundQueueWaitTime);
            totalActiveTaskTime = GetTaskBasedTimeStat(GetTotalActiveTaskTime);
            totalQueueTime = GetTaskBasedTimeStat(GetTotalQueueTime);
            totalBackgroundQueueTime = GetTaskBasedTimeStat(GetTotalBackgroundQueueTime);
            averageActiveTaskTime = GetTaskBasedTimeStat(GetAverageActiveTaskTime);
            averageQueueTime = GetTaskBasedTimeStat(GetAverageQueueTime);
            timeToStartNewTask = GetTaskBasedTimeStat(GetMaxEstimatedWaitTime);
            // The rejection metrics read and reset their counters on each call.
            rejectionsPerMinute = SetupStatVariable(TakeRejectionsPerMinute);
            // The rejection counter and the request counter are passed as the two delegates of the
            // rejection-rate variable.
            rejectionRate = SetupRateStatVariable(TakeRejectionCountForRate, TakeRequestCountForRate);
            activeUtilization = SetupStatVariable(SampleActiveUtilization);
            queueUtilization = SetupStatVariable(GetQueueUtilization);
            availableActiveSlots = GetPoolBasedTimeStat(GetAvailableActiveSlots);
            availableQueueSlots = GetPoolBasedTimeStat(GetAvailableQueueSlots);
            activeTaskCountMetric = GetPoolBasedTimeStat(GetActiveTaskCount);
            queuedTaskCountMetric = GetPoolBasedTimeStat(GetQueuedTaskCount);
        }

        /// <summary>
        /// Static and shared by both pools; Init replaces it.
        /// </summary>
        internal static IWorkerPoolStatsRecorder StatsRecorder
        {
            get { return CurrentStatsRecorder; }
            set { CurrentStatsRecorder = value; }
        }

        /// <summary>
        /// Used to determine the stats recorded on stats variables.
        /// </summary>
        /// <param name="statsRecorder">An instance of the <see cref="IWorkerPoolStatsRecorder"/> to log stats with.</param>
        public static void Init(IWorkerPoolStatsRecorder statsRecorder)
        {
            // Replaces the recorder that every pool uses for dequeue and utilization samples.
            StatsRecorder = statsRecorder;
        }
        private static int GetMaxQueueSize(WorkerPoolType type, int defaultValue)
        {
            return GetValueOrDefault(GeoStreamSettings.WorkerPoolMaxQueuesById, type, defaultValue);
        }

        private static int GetMaxQueueTime(WorkerPoolType type, int defaultValue)
        {
            return GetValueOrDefault(GeoStreamSettings.WorkerPoolMaxQueueTimesById, type, defaultValue);
        }

        private static int GetMaxActiveTasks(WorkerPoolType type, int defaultValue)
        {
            return GetValueOrDefault(GeoStreamSettings.WorkerPoolActiveTasksById, type, defaultValue);
        }

        private static int GetMaxBackgroundQueueSize(WorkerPoolType type, int defaultValue)
        {
            return GetValueOrDefault(GeoStreamSettings.WorkerPoolMaxBackgroundQueueTasksById, type, defaultValue);
        }

        private static int GetMaxSeedingQueueSize(WorkerPoolType type, int defaultValue)
        {
            return GetValueOrDefault(GeoStreamSettings.WorkerPoolMaxSeedingQueueById, type, defaultValue);
        }

        private static int GetMaxActiveTasksToSeed(WorkerPoolType type, int defaultValue)
        {
            return GetValueOrDefault(GeoStreamSettings.WorkerPoolMaxActiveTasksToSeedById, type, defaultValue);
        }

        /// <summary>
        /// Lookups use type.ToString(), so setting keys must match enum names such as
        /// WorkIntensive. A missing key returns defaultValue.
        /// </summary>
        private static int GetValueOrDefault(Dictionary<string, int> dictionary, WorkerPoolType type, int defaultValue)
        {
            int valueFromSettings;
            if (!dictionary.TryGetValue(type.ToString(), out valueFromSettings))
            {
                valueFromSettings = defaultValue;
            }
            return valueFromSettings;
        }

        private static void SetupWorkerPool(WorkerPoolType type, int workerThreads, int maxQueueSize, int maxQueueTime,
                                            int maxBackgroundQueueSize, int maxSeedingQueueSize, int maxActiveTasksToSeed)
        {
            // Assigning by index replaces any pool already stored for the type.
            PoolsByType[type] = new WorkerPool(type.ToString(), workerThreads, maxQueueSize, maxQueueTime,
                                            maxBackgroundQueueSize, maxSeedingQueueSize, maxActiveTasksToSeed);
        }

        /// <summary>
        /// Gets the maximum size of the worker pool queue as a total from all requests..
        /// </summary>
        /// <param name="type">The <see cref="WorkerPoolType" /> to return the queue size for.</param>
        /// <returns>The current maximum size of the worker pool queue.</returns>
        public static int GetQueueSize(WorkerPoolType type)
        {
            // Throws KeyNotFoundException for a type with no pool. It reads without the static
            // lock; PoolsByType is written only in the static constructor.
            return PoolsByType[type].MaxQueueSize;
        }

        internal static int GetActiveTaskLimit(WorkerPoolType type)
        {
            return PoolsByType[type].MaxActiveTasks;
        }

        /// <summary>
        /// Attempts to add a <see cref="IWorkerPoolTask" /> to a <see cref="WorkerPool" />.
        /// If the request has already been added to the <see cref="WorkerPool" /> it won't be added again.
        /// Any <see cref="IWorkerPoolTask" /> added with this method must also exist in <see cref="RequestCache{TRequest}" />.
        /// </summary>
        /// <param name="task">The <see cref="IWorkerPoolTask" /> to add.</param>
        /// <see cref="WorkerPool.AddBackgroundTask(IWorkerPoolTask)" />
        public static void AddTask(IWorkerPoolTask task)
        {
            // Add either starts the task or queues it. If queuing is refused, Add throws
            // GeoStreamServerBusyException before the key is recorded, so a rejected task is not
            // left in QueuedTasks. No duplicate check happens here, and an existing key is
            // overwritten.
            lock (TaskListLock)
            {
                PoolsByType[task.WorkerPoolType].Add(task, EnqueuePosition.Append, QueueKind.Normal);
                QueuedTasks[task.RequestKey] = task;
            }
        }

        /// <summary>
        /// Promotes a waiting seeding task with the same key: it removes that task from the seeding
        /// index, from QueuedTasks and from its pool's seeding queue, then adds the new task as a
        /// normal task. Returns false only when the key is still admitted in some other way, for
        /// example waiting normally, in the background queue, or running. A task that starts at
        /// once still returns true, and busy exceptions from AddTask propagate.
        /// </summary>
        internal static bool TryAddTask(IWorkerPoolTask task)
        {
            lock (TaskListLock)
            {
                IWorkerPoolTask queuedSeedingTask;
                if (QueuedSeedingTasks.TryGetValue(task.RequestKey, out queuedSeedingTask))
                {
                    // remove it from the seeding queue
                    QueuedSeedingTasks.Remove(task.RequestKey);
                    QueuedTasks.Remove(task.RequestKey);
                    // Uses the waiting task's own pool type, which may differ from the pool type
                    // of the incoming task.
                    PoolsByType[queuedSeedingTask.WorkerPoolType].SeedingQueueTasks.Remove(queuedSeedingTask);
                }

                if (QueuedTasks.ContainsKey(task.RequestKey))
                {
                    // the task was already queued - so can't process it on demand
                    return false;
                }

                AddTask(task);
                return true;
            }
        }

        /// <summary>
        /// Attempts to add a <see cref="IWorkerPoolTask" /> to a <see cref="WorkerPool" />'s seeding queue.
        /// If the request has already been added to the <see cref="WorkerPool" /> it won't be added again.
        /// Any <see cref="IWorkerPoolTask" />s added to the seeding queue won't start until there are no more requests in the regular queue.
        /// </summary>
        /// <param name="task">The <see cref="IWorkerPoolTask" /> to add.</param>
        /// <returns><code>true</code> if it was added to the seeding queue; otherwise, <code>false</code>.</returns>
        public static bool AddTaskToSeedingQueue(IWorkerPoolTask task)
        {
            lock (TaskListLock)
            {
                // A key that is already admitted, whether queued or running, is refused.
                if (QueuedTasks.ContainsKey(task.RequestKey))
                {
                    return false;
                }

                // Starts the task at once if this pool and the cross-pool seeding limit allow it.
                // Otherwise the task is queued, and GeoStreamServerBusyException is thrown before
                // the key is recorded when the seeding queue is full.
                PoolsByType[task.WorkerPoolType].AddToSeedingQueue(task);
                QueuedTasks[task.RequestKey] = task;
                return true;
            }
        }

        /// <summary>
        /// Attempts to add a <see cref="IWorkerPoolTask" /> to a <see cref="WorkerPool" />'s background process queue.
        /// If the request has already been added to the <see cref="WorkerPool" /> it won't be added again.
        /// </summary>
        /// <param name="task">The <see cref="IWorkerPoolTask" /> to add.</param>
        /// <see cref="WorkerPool.AddTask(IWorkerPoolTask)" />
        public static void AddBackgroundTask(IWorkerPoolTask task)
        {
            // Same as AddTask, but waiting tasks go to the background queue. That queue has no
            // wait-time limit and is drained only when the normal queue is empty.
            lock (TaskListLock)
            {
                PoolsByType[task.WorkerPoolType].Add(task, EnqueuePosition.Append, QueueKind.Background);
                QueuedTasks[task.RequestKey] = task;
            }
        }

        /// <summary>
        /// Attempts to remove a <see cref="IWorkerPoolTask" /> from a <see cref="WorkerPool" />.
        /// </summary>
        /// <param name="task">The <see cref="IWorkerPoolTask" /> to remove.</param>
        public static void RemoveTask(IWorkerPoolTask task)
        {
            // Removing the task frees its slot and may immediately start the next waiting or
            // seeding task on this thread. Only the active list is searched; a task still waiting
            // in a queue stays there.
            lock (TaskListLock)
            {
                PoolsByType[task.WorkerPoolType].Remove(task);
                QueuedTasks.Remove(task.RequestKey);
            }
            // Called outside the static lock, and also when the task was not found in the active
            // list.
            task.OnRunComplete();
        }

        /// <summary>
        /// Do something if <see cref="CurrentTask"/> is not null.
        /// </summary>
        /// <param name="action">The action to perform if <see cref="CurrentTask"/> is not null.</param>
        public static void DoForCurrentTask(Action<IWorkerPoolTask> action)
        {
            if (CurrentTask != null)
            {
                action(CurrentTask);
            }
        }

        /// <summary>
        /// The pool is looked up under the static lock, but AbortQueuedTask runs after that lock is
        /// released and takes only the pool's lock. The key is left in QueuedTasks.
        /// </summary>
        internal static void AbortTimedOutTask(IWorkerPoolTask task)
        {
            WorkerPool pool;
            lock (TaskListLock)
            {
                pool = PoolsByType[task.WorkerPoolType];
            }
            
            pool.AbortQueuedTask(task);
        }

        internal static TimeSpan GetQueueWaitTime(WorkerPoolType type)
        {
            lock(TaskListLock)
            {
                // Age of the task at the head of the normal queue, or zero when the queue is
                // empty.
                return PoolsByType[type].GetNormalQueueWaitTime();
            }

        }

        /// <summary>
        /// Takes the task out of the active list of the pool named by the argument, which can start
        /// another waiting task there. It then puts the task at the front of the normal queue of
        /// the pool named by the task itself. Prepend skips both limits, so this never rejects, and
        /// the task still starts at once if a slot is free. The call counts as a new request.
        /// </summary>
        internal static void RequeueTask(IWorkerPoolTask task, WorkerPoolType pool)
        {
            lock (TaskListLock)
            {
                PoolsByType[pool].Remove(task);
                PoolsByType[task.WorkerPoolType].Add(task, EnqueuePosition.Prepend, QueueKind.Normal);
            }
        }

        /// <summary>
        /// Registers thirteen metrics under display names with the caller's delegate. Time values
        /// are in milliseconds because GetTaskBasedTimeStat converts them with TotalMilliseconds.
        /// </summary>
        internal void ReportStatistics(Action<string, RollingAverage> addStatsVariableDelegate)
        {
            addStatsVariableDelegate("Max background queue time (ms)", maxBackgroundQueueTime);
            addStatsVariableDelegate("Max queue time (ms)", maxQueueTimeMetric);
            addStatsVariableDelegate("Max active task time (ms)", maxActiveTaskTime);
            addStatsVariableDelegate("Total background queue time (ms)", totalBackgroundQueueTime);
            addStatsVariableDelegate("Total queue time (ms)", totalQueueTime);
            addStatsVariableDelegate("Total active task time (ms)", totalActiveTaskTime);
            addStatsVariableDelegate("Average queue time (ms)", averageQueueTime);
            addStatsVariableDelegate("Average active task time (ms)", averageActiveTaskTime);
            addStatsVariableDelegate("Queue utilization (%)", queueUtilization);
            addStatsVariableDelegate("Active utilization (%)", activeUtilization);
            addStatsVariableDelegate("Time to start new task (ms)", timeToStartNewTask);
            addStatsVariableDelegate("Rejections (per minute)", rejectionsPerMinute);
            addStatsVariableDelegate("Rejection rate (rejections/total)", rejectionRate);
        }
        
        /// <summary>
        /// Returns a list built under the static lock, so callers enumerate it without holding that
        /// lock.
        /// </summary>
        internal static IEnumerable<WorkerPool> AllPools
        {
            get
            {
                lock (TaskListLock)
                {
                    return new List<WorkerPool>(PoolsByType.Values);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="WorkerPool"/> that corresponds with the <see cref="WorkerPoolType"/>.
        /// </summary>
        /// <param name="type">The <see cref="WorkerPoolType"/> whose <see cref="WorkerPool"/> you would like to retrieve.</param>
        /// <returns>The <see cref="WorkerPool"/> that corresponds with the <see cref="WorkerPoolType"/>.</returns>
        public static WorkerPool GetWorkerPool(WorkerPoolType type)
        {
            // Throws KeyNotFoundException for a type with no pool.
            lock (TaskListLock)
            {
                return PoolsByType[type];
            }
        }

        /// <summary>
        /// Wraps a TimeSpan sampler into a RollingAverage of milliseconds; for example, a 1.5 s
        /// wait is sampled as 1500.
        /// </summary>
        private RollingAverage GetTaskBasedTimeStat(Func<TimeSpan> calculate)
        {
            return SetupStatVariable(() => calculate().TotalMilliseconds);
        }

        /// <summary>
        /// Count samplers are widened from int to double.
        /// </summary>
        private RollingAverage GetPoolBasedTimeStat(Func<int> calculate)
        {
            return SetupStatVariable(() => calculate());
        }

        private RollingAverage SetupStatVariable(Func<double> calculate)
        {
            return RollingAverage.Create(ShortWindow, LongWindow, new Function<double>(() => calculate()));
        }

        private RollingAverage SetupRateStatVariable(Func<double> calculate, Func<double> denominatorBackup)
        {
            return RollingAverage.Create(ShortWindow, LongWindow, calculate, denominatorBackup);
        }

        internal string Name { get; private set; }

        internal int MaxQueueSize { get; private set; }
        internal int MaxQueueTime { get; private set; }
        internal int MaxActiveTasks { get; private set; }
        internal int MaxBackgroundQueueSize { get; private set; }
        internal int MaxSeedingQueueSize { get; private set; }
        /// <summary>
        /// Settable inside the assembly, so the cross-pool seeding limit can change while running.
        /// The other limits are fixed at construction.
        /// </summary>
        internal int MaxActiveTasksToSeed { get; set; }

        /// <summary>
        /// Reads the normal queue under the pool lock.
        /// </summary>
        internal IWorkerPoolTask[] GetQueuedTasks()
        {
            IWorkerPoolTask[] queuedTasksArray;
            lock (PoolLock)
            {
                queuedTasksArray = QueuedNormalTasks.GetArrayOfValues();
            }
            return queuedTasksArray;
        }

        /// <summary>
        /// Pairs each waiting normal task with its estimated wait. Both are computed in the same
        /// lock, so they reflect one state. Only as many estimates as there are tasks are kept,
        /// which drops the trailing estimate for a new arrival.
        /// </summary>
        internal IWorkerPoolTask[] GetQueuedTasks(out TimeSpan[] estimatedTimeRemaining)
        {
            IWorkerPoolTask[] queuedTasksArray;
            var timeSpans = new List<TimeSpan>();
            lock (PoolLock)
            {
                queuedTasksArray = QueuedNormalTasks.GetArrayOfValues();
                timeSpans = GetTimesUntilFinished();
            }
            estimatedTimeRemaining = timeSpans.GetRange(0, queuedTasksArray.Length).ToArray();
            return queuedTasksArray;
        }

        internal IWorkerPoolTask[] GetBackgroundQueuedTasks()
        {
            IWorkerPoolTask[] queuedTasksArray;
            lock (PoolLock)
            {
                queuedTasksArray = QueuedBackgroundTasks.GetArrayOfValues();
            }
            return queuedTasksArray;
        }

        internal IWorkerPoolTask[] GetActiveTasks()
        {
            IWorkerPoolTask[] activeTasksArray;
            lock (PoolLock)
            {
                activeTasksArray = ActiveTasks.ToArray();
            }
            return activeTasksArray;
        }

        internal IWorkerPoolTask[] GetSeedingQueuedTasks()
        {
            IWorkerPoolTask[] queuedTasksArray;
            lock (PoolLock)
            {
                queuedTasksArray = SeedingQueueTasks.GetArrayOfValues();
            }
            return queuedTasksArray;
        }

        internal int ActiveTaskCount
        {
            get
            {
                lock (PoolLock)
                {
                    return ActiveTasks.Count;
                }
            }
        }

        /// <summary>
        /// Counts the request, then lets CanStartTask decide. Callers hold the static lock around
        /// this increment.
        /// </summary>
        private void Add(IWorkerPoolTask task, EnqueuePosition position, QueueKind queueKind)
        {
            RequestCount++;
            Add(task, position, queueKind, CanStartTask);
        }

        /// <summary>
        /// Seeding tasks use the stricter CanStartSeedingTask test and are not counted as requests.
        /// </summary>
        private void AddToSeedingQueue(IWorkerPoolTask task)
        {
            Add(task, EnqueuePosition.Append, QueueKind.Seeding, CanStartSeedingTask);
        }

        /// <summary>
        /// Under the pool lock, either starts the task at once or queues it; Status is set to
        /// Queued first in both branches. Queuing may throw GeoStreamServerBusyException, which
        /// leaves the task in neither the active list nor a queue.
        /// </summary>
        private void Add(IWorkerPoolTask task, EnqueuePosition position, QueueKind queueKind, Func<bool> addToActiveSet)
        {
            lock(PoolLock)
            {
                task.Status = RequestStatus.Queued;
                if (addToActiveSet())
                {
                    StartTaskService(task);
                }
                else
                {
                    EnqueueTask(task, position, queueKind);
                }
            }
        }

        /// <summary>
        /// If the task is not in the active list, nothing is removed, yet HandleTaskCompletion
        /// still runs and may start a waiting task.
        /// </summary>
        internal void Remove(IWorkerPoolTask task)
        {
            lock(PoolLock)
            {
                ActiveTasks.Remove(task);
                HandleTaskCompletion();
            }
        }

        [Unobfuscated]
        internal static void RegisterSeedingRequestProvider(WorkerPoolType workerpoolType, Action addSeedingRequestDelegate, ILogger logger)
        {
            // Attaches the provider to the pool for the given type and starts the first refill.
            // Throws KeyNotFoundException for a type with no pool.
            PoolsByType[workerpoolType].RegisterSeedingRequestProvider(addSeedingRequestDelegate, logger);
        }

        /// <summary>
        /// Builds a self-referencing refill loop. It calls the provider while ShouldAttemptToSeed
        /// allows. On the first exception it schedules a one-shot timer that reruns the loop after
        /// a backoff delay, then ends the current pass.
        /// </summary>
        private void RegisterSeedingRequestProvider(Action addSeedingRequestDelegate, ILogger logger)
        {
            // Declared null first so the lambda can refer to itself when rescheduling.
            Action<TimeSpan, RetryPolicy> refillWithRetry = null;

            refillWithRetry = (previousDelay, previousRetryPolicy) =>
            {
                while (ShouldAttemptToSeed())
                {
                    try
                    {
                        addSeedingRequestDelegate();
                    }
                    catch (Exception ex)
                    {
                        // Running out of seeding requests switches to the long policy; any other
                        // failure uses the short one.
                        var nextRetryPolicy = ex is OutOfSeedingRequestsException
                                  ? RetryPolicy.LongBackoffPolicy
                                  : RetryPolicy.ShortBackoffPolicy;

                        TimeSpan nextDelay;
                        // When the failure kind repeats, the previous delay is multiplied and
                        // capped. The short policy goes 1 s, 5 s, 25 s, then 125 s capped to 120
                        // s. The long policy goes 10 min, 50 min, 250 min, then 1250 min capped to
                        // 12 h.
                        if (nextRetryPolicy == previousRetryPolicy)
                        {
                            var increasedDelay = TimeSpan.FromTicks(previousDelay.Ticks * previousRetryPolicy.Multiplier);

                            nextDelay = increasedDelay > previousRetryPolicy.MaxDelay
                                            ? previousRetryPolicy.MaxDelay
                                            : increasedDelay;
                        }
                        else
                        {
                            // A change of policy, or the first failure (previous policy null),
                            // starts at that policy's base delay.
                            nextDelay = nextRetryPolicy.BaseDelay;
                        }

                        // Created with the single-argument constructor, so it does not fire until
                        // Change arms it. The variable is assigned before the callback runs, so
                        // the callback can dispose its own timer.
                        System.Threading.Timer nextDelayTimer = null;
                        nextDelayTimer = new System.Threading.Timer(o =>
                            {
                                try
                                {
                                    // Starts the next pass asynchronously with the delay and
                                    // policy just used, so a following failure of the same kind
                                    // grows from here.
                                    refillWithRetry.BeginInvoke(nextDelay, nextRetryPolicy, c => { }, null);
                                }
                                catch (Exception exception)
                                {
                                    logger.LogException(exception, "Failed to start a seeding queue refill request.");
                                }
                                finally
                                {
                                    // Disposed in finally, so each timer fires once and is
                                    // released whether or not the restart began.
                                    nextDelayTimer.Dispose();
                                }
                            });

                        // Due after nextDelay with a period of -1 ms, which means no repeat, so it
                        // fires once.
                        nextDelayTimer.Change(nextDelay, TimeSpan.FromMilliseconds(-1));

                        // Ends this pass and leaves the work to the timer. SeedPermission stays
                        // true from the last ShouldAttemptToSeed, so TrySeed does not start a
                        // parallel pass in the meantime.
                        break;
                    }
                }
            };

            // Each fresh start passes a zero delay and a null policy, so the backoff restarts from
            // the base delay.
            SeedAction = () => refillWithRetry(TimeSpan.Zero, null);

            // The first pass starts asynchronously at registration.
            SeedAction.BeginInvoke(c => { }, null);
        }

        /// <summary>
        /// The seeding key is recorded only after AddToQueue succeeds, and StartTimer runs outside
        /// the lock only for tasks that were actually queued. A rejection throws before either
        /// happens.
        /// </summary>
        private void EnqueueTask(IWorkerPoolTask task, EnqueuePosition position, QueueKind queueKind)
        {
            lock (PoolLock)
            {
                if (queueKind == QueueKind.Background)
                {
                    AddToQueue(QueuedBackgroundTasks, task, position, MaxBackgroundQueueSize);
                }
                else if (queueKind == QueueKind.Normal)
                {
                    AddToQueue(QueuedNormalTasks, task, position, MaxQueueSize, MaxQueueTime);
                }
                else
                {
                    AddToQueue(SeedingQueueTasks, task, position, MaxSeedingQueueSize);
                    QueuedSeedingTasks.Add(task.RequestKey, task);
                }
            }
            task.StartTimer();
        }

        /// <summary>
        /// Background and seeding queues get no wait-time limit because maxQueueTime is 0.
        /// </summary>
        private void AddToQueue(TaskQueue<IWorkerPoolTask> queue, IWorkerPoolTask task, EnqueuePosition position, int maxSize)
        {
            AddToQueue(queue, task, position, maxSize, 0);
        }

        private void AddToQueue(TaskQueue<IWorkerPoolTask> queue, IWorkerPoolTask task, EnqueuePosition position, int maxSize, int maxQueueTime)
        {
            // Prepend always succeeds and ignores both limits.
            if (position == EnqueuePosition.Prepend)
            {
                queue.EnqueueFirst(task);
                return;
            }

            // Zero disables each limit. With maxSize 10 and 10 tasks waiting, the task is
            // rejected. With maxQueueTime 30 and an estimated 45 s wait for a newcomer, the task
            // is rejected even if there is room.
            var canQueue = (maxSize == 0 || queue.Count < maxSize)
                            &&
                           (maxQueueTime == 0 || GetMaxEstimatedWaitTime().TotalSeconds < maxQueueTime);

            if (canQueue)
            {
                queue.Enqueue(task);
            }
            else
            {
                RejectCount++;
                RequestRejectCount++;
                // Cleanup errors are swallowed, so the busy exception is what the caller sees.
                try
                {
                    task.Cleanup();
                }
                catch
                {
                }
                throw new GeoStreamServerBusyException();
            }
        }

        private void StartTaskService(IWorkerPoolTask task)
        {
            lock (PoolLock)
            {
                ActiveTasks.Add(task);
                task.StartService();
            }
        }

        /// <summary>
        /// Fills at most one free slot per call: from the normal queue first, then the background
        /// queue. Only when both are empty does it try seeding across all pools.
        /// </summary>
        private void HandleTaskCompletion()
        {
            lock (PoolLock)
            {
                if (ActiveTasks.Count < MaxActiveTasks)
                {
                    IWorkerPoolTask nextTask = null;

                    if (QueuedNormalTasks.Count > 0)
                    {
                        nextTask = QueuedNormalTasks.Dequeue();
                    }
                    else if (QueuedBackgroundTasks.Count > 0)
                    {
                        nextTask = QueuedBackgroundTasks.Dequeue();
                    }

                    if (nextTask != null)
                    {
                        // Reports how long the task waited, measured from its QueuedTime.
                        StatsRecorder.TaskDequeued(Name, DateTime.UtcNow - nextTask.QueuedTime);
                        StartTaskService(nextTask);
                    }
                    else
                    {
                        // Runs while this pool's lock is held and reads the state of every pool.
                        SeedQueue();
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the MaxActiveTasksToSeed setting and current active task count allow starting seeding request.
        /// </summary>
        /// <param name="activeTaskCountInAllPools">Active task count over all pools.</param>
        /// <returns>True if we can seed, false if we shouldn't seed.</returns>
        private bool CanProcessMore(int activeTaskCountInAllPools)
        {
            // With MaxActiveTasksToSeed 1, seeding proceeds only when no task is active in any
            // pool and this pool has a free slot.
            return (activeTaskCountInAllPools < MaxActiveTasksToSeed) && (ActiveTasks.Count < MaxActiveTasks);
        }

        /// <summary>
        /// Each pool's count is read under that pool's lock, one pool at a time, so the sum is not
        /// a single atomic snapshot.
        /// </summary>
        private static int GetActiveTaskCountInAllPools()
        {
            var activeTaskCountInAllPools = 0;

            ArrayUtils.ForEach(PoolsByType.Values,
                workerPool => { activeTaskCountInAllPools += workerPool.ActiveTaskCount; });

            return activeTaskCountInAllPools;
        }

        private static void SeedQueue()
        {
            // The all-pool count is taken once and reused for every pool that TrySeed checks.
            var activeTaskCountInAllPools = GetActiveTaskCountInAllPools();

            ArrayUtils.Any(PoolsByType.Values, workerPool => workerPool.TrySeed(activeTaskCountInAllPools));
        }

        /// <summary>
        /// Starts one seeding task from this pool when allowed. If the refill loop had stopped for
        /// lack of room, this dequeue has just made room, so the loop is restarted asynchronously.
        /// </summary>
        private bool TrySeed(int activeTaskCountInAllPools)
        {
            if (SeedingQueueTasks.Count > 0 && CanProcessMore(activeTaskCountInAllPools))
            {
                IWorkerPoolTask nextTask = SeedingQueueTasks.Dequeue();
                // Only the seeding index is cleared. The key stays in QueuedTasks while the task
                // runs, so duplicates are still refused.
                QueuedSeedingTasks.Remove(nextTask.RequestKey);
                lock (SeedingLock)
                {
                    if (!SeedPermission)
                    {
                        SeedPermission = true;
                        SeedAction.BeginInvoke(c => { }, null);
                    }
                }
                StartTaskService(nextTask);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fails the task with status 503 whether or not it was found, and the seeding queue is not
        /// searched. The cast requires the task to implement IFailable.
        /// </summary>
        internal void AbortQueuedTask(IWorkerPoolTask task)
        {
            bool removedFromQueue;
            var isBackgroundTask = false;

            lock (PoolLock)
            {
                // removedFromQueue holds whether the task was found and removed from a
                // queue. The task is failed even when it was in neither queue.
                removedFromQueue = QueuedNormalTasks.Remove(task);
                if (!removedFromQueue)
                {
                    removedFromQueue = QueuedBackgroundTasks.Remove(task);
                    isBackgroundTask = removedFromQueue;
                }
            }

            var requestType = isBackgroundTask ? "Background request" : "Request";

            // For example, a background task with a 30-second QueueTimeout gives "Background
            // request timed out: task was queued for longer than 30 and was aborted."
            string message = string.Format(
                "{0} timed out: task was queued for longer than {1} and was aborted.",
                requestType,
                task.QueueTimeout.TotalSeconds);

            ((IFailable)task).Fail(message, 503);
        }

        internal TimeSpan GetNormalQueueWaitTime()
        {
            return CalculateLongestWaitTime(QueuedNormalTasks);
        }

        internal TimeSpan GetBackgroundQueueWaitTime()
        {
            return CalculateLongestWaitTime(QueuedBackgroundTasks);
        }

        private TimeSpan CalculateLongestWaitTime(TaskQueue<IWorkerPoolTask> queue)
        {
            lock (PoolLock)
            {
                return queue.Count > 0
                           ? DateTime.UtcNow - queue.Peek().QueuedTime
                           : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The longest time any active task has run since its ServiceTime, or zero when none is
        /// active.
        /// </summary>
        internal TimeSpan GetMaxActiveTaskTime()
        {
            lock (PoolLock)
            {
                return ActiveTasks.Count == 0 ? 
                    TimeSpan.Zero : 
                    ArrayUtils.Max(ActiveTasks, task => DateTime.UtcNow - task.ServiceTime);
            }
        }

        /// <summary>
        /// The getters read their arrays under the pool lock, and TotalDuration sums them under
        /// that lock again.
        /// </summary>
        internal TimeSpan GetTotalQueueTime()
        {
            return TotalDuration(GetQueuedTasks(), t => t.QueuedTime);
        }

        internal TimeSpan GetTotalBackgroundQueueTime()
        {
            return TotalDuration(GetBackgroundQueuedTasks(), t => t.QueuedTime);
        }

        internal TimeSpan GetTotalActiveTaskTime()
        {
            return TotalDuration(GetActiveTasks(), t => t.ServiceTime);
        }

        /// <summary>
        /// All ages are measured against one shared now. For example, tasks waiting 2 s, 5 s and 1
        /// s total 8 s.
        /// </summary>
        private TimeSpan TotalDuration(IWorkerPoolTask[] tasks, Func<IWorkerPoolTask, DateTime> getStartTime)
        {
            lock (PoolLock)
            {
                var now = DateTime.UtcNow;
                var totalWaitingForTasks = tasks.Aggregate(TimeSpan.Zero, (current, task) => current.Add(now - getStartTime(task)));

                return totalWaitingForTasks;
            }
        }

        internal TimeSpan GetAverageQueueTime()
        {
            return MeanDuration(QueuedNormalTasks.GetArrayOfValues(), t => t.QueuedTime);
        }

        internal TimeSpan GetAverageActiveTaskTime()
        {
            return MeanDuration(ActiveTasks.ToArray(), t => t.ServiceTime);
        }

        /// <summary>
        /// Integer division of ticks truncates; 8 s over 3 tasks gives about 2.667 s. No tasks
        /// gives zero.
        /// </summary>
        private TimeSpan MeanDuration(IWorkerPoolTask[] tasks, Func<IWorkerPoolTask, DateTime> getStartTime)
        {
            lock (PoolLock)
            {
                var averageWaitTime = tasks.Length > 0
                    ? TotalDuration(tasks, getStartTime).Ticks / tasks.Length
                    : 0;

                return new TimeSpan(averageWaitTime);
            }
        }

        /// <summary>
        /// Percentage of the normal-queue limit in use; 4 of 10 gives 40. A limit of zero returns
        /// 0.
        /// </summary>
        internal double GetQueueUtilization()
        {
            if (MaxQueueSize == 0)
            {
                return 0;
            }

            return (double)QueuedNormalTasks.Count / MaxQueueSize * 100;
        }

        /// <summary>
        /// Percentage of active slots in use; 12 of 16 gives 75.
        /// </summary>
        internal double GetActiveUtilization()
        {
            return (double)ActiveTasks.Count / MaxActiveTasks * 100;
        }

        internal int GetQueuedTaskCount()
        {
            return QueuedNormalTasks.Count;
        }

        internal int GetActiveTaskCount()
        {
            return ActiveTasks.Count;
        }

        /// <summary>
        /// Can be negative when Prepend has pushed the queue past its limit.
        /// </summary>
        internal int GetAvailableQueueSlots()
        {
            return MaxQueueSize - QueuedNormalTasks.Count;
        }

        internal int GetAvailableSeedingSlots()
        {
            return MaxSeedingQueueSize - SeedingQueueTasks.Count;
        }

        internal int GetAvailableActiveSlots()
        {
            return MaxActiveTasks - ActiveTasks.Count;
        }

        /// <summary>
        /// Reads and resets the counter, returning the rejections since the last call multiplied by
        /// 12. For example, 3 rejections gives 36.
        /// </summary>
        internal double TakeRejectionsPerMinute()
        {
            var result = RejectCount;
            RejectCount = 0;
            return result*perMinuteFactor;
        }

        /// <summary>
        /// Also reads and resets, separately from RejectCount.
        /// </summary>
        internal double TakeRejectionCountForRate()
        {
            double result = RequestRejectCount;
            RequestRejectCount = 0;
            return result;
        }

        internal double TakeRequestCountForRate()
        {
            double result = RequestCount;
            RequestCount = 0;
            return result;
        }

        /// <summary>
        /// The last estimate is the wait a task arriving now would face. It is zero when a slot is
        /// free; otherwise it is the wait after all queued tasks have been placed.
        /// </summary>
        internal TimeSpan GetMaxEstimatedWaitTime()
        {
            var timeToStartTasksAsTimeSpan = GetTimesUntilFinished();
            return timeToStartTasksAsTimeSpan[timeToStartTasksAsTimeSpan.Count - 1];
        }

        /// <summary>
        /// Simulates how slots are handed off. The remaining times of the active tasks go into an
        /// ascending list. Each queued task takes the earliest-finishing slot, waits that long, and
        /// reinserts its wait plus its own estimate.
        /// </summary>
        private List<TimeSpan> GetTimesUntilFinished()
        {
            lock (PoolLock)
            {
                // A free slot means no wait, so the list holds only a zero.
                if (ActiveTasks.Count < MaxActiveTasks)
                {
                    return new List<TimeSpan> { TimeSpan.Zero };
                }

                var currentlyActiveTasksBySpan = new List<TaskEstimate>();
                foreach (var task in ActiveTasks)
                {
                    var timeRemaining = task.GetEstimatedTimeRemaining();
                    AddToSortedSpanList(task, timeRemaining, currentlyActiveTasksBySpan);
                }

                var result = new List<TimeSpan>();
                // Example: two slots finishing in 3 s and 7 s, and a queue holding A (4 s) then B
                // (2 s). A waits 3 and reinserts 7, giving 7, 7. B waits 7 and reinserts 9. A
                // newcomer then waits 7, so the result is 3, 7, 7.
                foreach (var task in QueuedNormalTasks.GetArrayOfValues())
                {
                    var timeWaitingForAvailableCore = PopNextSmallestDuration(currentlyActiveTasksBySpan).EstimatedWait;
                    result.Add(timeWaitingForAvailableCore);
                    AddToSortedSpanList(task, task.GetEstimatedTimeRemaining() + timeWaitingForAvailableCore, currentlyActiveTasksBySpan);
                }
                // The extra entry is the wait for a task queued after all current ones.
                result.Add(PopNextSmallestDuration(currentlyActiveTasksBySpan).EstimatedWait);
                return result;
            }
        }

        private TaskEstimate PopNextSmallestDuration(List<TaskEstimate> currentlyActiveTasksBySpan)
        {
            // The list is kept ascending, so index 0 finishes soonest.
            var earliest = currentlyActiveTasksBySpan[0];
            currentlyActiveTasksBySpan.RemoveAt(0);
            return earliest;
        }

        /// <summary>
        /// Adds the task to a sorted list.
        /// </summary>
        private void AddToSortedSpanList(IWorkerPoolTask task, TimeSpan duration, List<TaskEstimate> taskList)
        {
            //increasing durations from start
            var taskWithDuration = new TaskEstimate { EstimatedWait = duration };

            // BinarySearch returns the complement of the insertion point when no equal value
            // exists, and ~ turns it back, keeping the list ascending. An equal value is inserted
            // at the found index.
            var index = taskList.BinarySearch(taskWithDuration);
            if (index < 0) index = ~index;

            taskList.Insert(index, taskWithDuration);
        }

        /// <summary>
        /// Also forwards each sample to the stats recorder with the pool name.
        /// </summary>
        private double SampleActiveUtilization()
        {
            var percentageTaken = GetActiveUtilization();

            StatsRecorder.UtilizationSampled(Name, percentageTaken);

            return percentageTaken;
        }

        private bool CanStartTask()
        {
            return ActiveTasks.Count < MaxActiveTasks;
        }

        private bool CanStartSeedingTask()
        {
            // Needs a free slot here and room under the cross-pool seeding limit; CanProcessMore
            // repeats the slot test.
            return ActiveTasks.Count < MaxActiveTasks && CanProcessMore(GetActiveTaskCountInAllPools());
        }

        /// <summary>
        /// A MaxSeedingQueueSize of zero means no limit, so the loop keeps calling the provider
        /// until it throws. Otherwise, a limit of 5 with 5 tasks waiting returns false. The result
        /// is stored in SeedPermission so TrySeed knows whether the loop has stopped.
        /// </summary>
        private bool ShouldAttemptToSeed()
        {
            bool result;
            lock (SeedingLock)
            {
                result = MaxSeedingQueueSize == 0 || GetAvailableSeedingSlots() > 0;
                SeedPermission = result;
            }
            return result;
        }

        /// <summary>
        /// Ordered by EstimatedWait only, for BinarySearch and the sorted insert.
        /// </summary>
        private struct TaskEstimate : IComparable<TaskEstimate>
        {
            public TimeSpan EstimatedWait;

            public int CompareTo(TaskEstimate task2)
            {
                if (EstimatedWait > task2.EstimatedWait)
                    return 1;
                if (EstimatedWait < task2.EstimatedWait)
                    return -1;
                return 0;
            }
        }

        /// <summary>
        /// Two fixed policies, both with multiplier 5: the short one runs from 1 s up to 2 min, and
        /// the long one from 10 min up to 12 h. The refill loop compares them by reference.
        /// </summary>
        private class RetryPolicy
        {
            public static readonly RetryPolicy ShortBackoffPolicy = new RetryPolicy(TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(2), 5);
            public static readonly RetryPolicy LongBackoffPolicy = new RetryPolicy(TimeSpan.FromMinutes(10), TimeSpan.FromHours(12), 5); 

            private RetryPolicy(TimeSpan baseDelay, TimeSpan maxDelay, int multiplier)
            {
                BaseDelay = baseDelay;
                MaxDelay = maxDelay;
                Multiplier = multiplier;
            }

            public TimeSpan BaseDelay { get; private set; }
            public TimeSpan MaxDelay { get; private set; }
            public int Multiplier { get; private set; }
        }

        private enum QueueKind
        {
            Normal = 0,
            Background = 1,
            Seeding = 2
        }

        /// <summary>
        /// Prepend is passed only by RequeueTask and skips queue limits.
        /// </summary>
        private enum EnqueuePosition
        {
            Append = 0,
            Prepend = 1
        }
    }
}
