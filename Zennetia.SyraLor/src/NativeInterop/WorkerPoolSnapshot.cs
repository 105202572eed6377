/*
 * Captures a point-in-time view of a worker pool and its tasks. The WorkerPoolSnapshot constructor
 * walks the given task array and builds one TaskSnapshot per task, locking each task while reading
 * its key, its status, the time elapsed since its start and, when a wait limit is set, an
 * estimated time to start. Both classes can render the captured values as a nested dictionary of
 * named values or as an indented text report. In both forms, wait-related entries are left out
 * when they are zero or unset.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// The state of a single worker pool task at the time of the snapshot
	/// </summary>
	internal class TaskSnapshot
	{
		public string Key;
		public TimeSpan RunningTime;
		public RequestStatus Status;
		public TimeSpan EstimatedTimeToStart;

		public TaskSnapshot(string key, RequestStatus status, TimeSpan runningTime, TimeSpan estimatedTimeToStart)
		{
			Key = key;
			Status = status;
			RunningTime = runningTime;
			EstimatedTimeToStart = estimatedTimeToStart;
		}

		public Dictionary<string, object> ToDictionary()
		{
			var values = new Dictionary<string, object>
			{
				{ "Key", Key },
				{ "Status", Status },
				{ "RunningTime", RunningTime }
			};

			// Tasks in a pool without a wait limit get TimeSpan.Zero, so they produce only the
			// three base entries.
			if (EstimatedTimeToStart > TimeSpan.Zero)
			{
				values.Add("EstimatedTimeToStart", EstimatedTimeToStart);
			}

			return values;
		}

		public override string ToString()
		{
			string time = RunningTime.ToString();
			if (EstimatedTimeToStart > TimeSpan.Zero)
			{
				time = string.Format("{0}, EstimatedTimeToStart: {1}", time, EstimatedTimeToStart);
			}

			// The leading spaces and trailing newline put each task on its own line, indented
			// under the pool header that WorkerPoolSnapshot.ToString writes.
			return string.Format("        Key: {0}, Status: {1}, RunningTime: {2}\n", Key, Status, time);
		}
	}

	/// <summary>
	/// The state of a worker pool and its tasks at the time of the snapshot
	/// </summary>
	internal class WorkerPoolSnapshot
	{
		public int MaxConcurrency;
		public int MaxWaitTime;
		public List<TaskSnapshot> Tasks;
		public string PoolName;

		public WorkerPoolSnapshot(IWorkerPoolTask[] tasks, int maxConcurrency, int maxWaitTime, string poolName, Func<IWorkerPoolTask, DateTime> getStartTime, Func<int, TimeSpan> getEstimatedTimeToStart)
		{
			PoolName = poolName;
			MaxConcurrency = maxConcurrency;
			MaxWaitTime = maxWaitTime;
			Tasks = CreateTaskSnapshots(tasks, maxWaitTime, getStartTime, getEstimatedTimeToStart);
		}

		private static List<TaskSnapshot> CreateTaskSnapshots(IWorkerPoolTask[] tasks, int maxWaitTime, Func<IWorkerPoolTask, DateTime> getStartTime, Func<int, TimeSpan> getEstimatedTimeToStart)
		{
			var snapshots = new List<TaskSnapshot>();

			for (int index = 0; index < tasks.Length; index++)
			{
				IWorkerPoolTask task = tasks[index];
				// The lock keeps the start time, key and status consistent with each other against
				// other code that locks the same task object.
				lock (task)
				{
					// For example, a start time of 10:00:00 UTC read at 10:00:05 UTC gives a
					// RunningTime of 5 seconds.
					TimeSpan runningTime = DateTime.UtcNow - getStartTime(task);
					// The estimator receives the task's position in the array, not the task
					// itself, and is never called when maxWaitTime is zero or negative.
					TimeSpan timeToStart = maxWaitTime > 0 ? getEstimatedTimeToStart(index) : TimeSpan.Zero;
					snapshots.Add(new TaskSnapshot(task.RequestKey, task.Status, runningTime, timeToStart));
				}
			}

			return snapshots;
		}

		public Dictionary<string, object> ToDictionary()
		{
			var values = new Dictionary<string, object>
			{
				{ "Count", Tasks.Count },
				{ "Max", MaxConcurrency }
			};

			if (MaxWaitTime > 0)
			{
				values.Add("MaxWaitTime", MaxWaitTime);
			}

			// Each task becomes its own dictionary, so "Tasks" holds a list of dictionaries.
			values.Add("Tasks", Tasks.ConvertAll(task => task.ToDictionary()));
			return values;
		}

		public override string ToString()
		{
			var builder = new StringBuilder();

			string count = Tasks.Count.ToString();
			if (MaxConcurrency > 0)
			{
				// For example, 3 tasks with MaxConcurrency 8 give "3/8". Adding a MaxWaitTime of
				// 30 gives "3/8 (30 second max wait time)".
				count = string.Format("{0}/{1}", count, MaxConcurrency);
			}

			if (MaxWaitTime > 0)
			{
				count = string.Format("{0} ({1} second max wait time)", count, MaxWaitTime);
			}

			builder.AppendFormat("\t      {0} : {1}\n", PoolName, count);
			Tasks.ForEach(task => builder.Append(task.ToString()));
			return builder.ToString();
		}
	}
}
