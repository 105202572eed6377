using System;
using System.Collections.Generic;

#nullable enable

namespace NativeInterop
{
	/// <summary>
	/// Queues actions that run once they are ready, or once their maximum wait time has passed.
	/// An extra action can run once when a threshold of the maximum wait time has passed.
	/// </summary>
	internal class TimedActionQueue
	{
		/// <summary>
		/// IDs wrap back to 0 at this value, so a long-lived queue can reuse an ID; Cancel with an
		/// old ID could then remove a newer task.
		/// </summary>
		private const int MAX_TASK_COUNT = 16777216; //2^24, task IDs will wrap at this value
		private const int DEFAULT_REFRESH_PERIOD = 200;

		private int _lastTaskID; //To ensure unique taskIDs
		private bool _timerExecuting;
		private readonly Dictionary<int, PendingItem> _taskTrackerLookUp = new Dictionary<int, PendingItem>();
		private int _timerRefreshPeriod = DEFAULT_REFRESH_PERIOD;

		public TimedActionQueue()
		{
		}

		public TimedActionQueue(int interval)
		{
			_timerRefreshPeriod = interval;
		}

		public int Enqueue(TimeSpan maxWaitTime, Func<bool> preExecute, Action taskAction, Action? taskExpiredAction)
			=> Enqueue(maxWaitTime, preExecute, taskAction, taskExpiredAction, 1, () => { }); // 1 puts the threshold at the max wait time

		public int Enqueue(TimeSpan maxWaitTime, Func<bool> preExecute, Action taskAction, Action? taskExpiredAction, double taskThresholdPercentage, Action? taskThresholdAction)
		{
			int taskID;

			lock (_taskTrackerLookUp)
			{
				_lastTaskID++;
				if (_lastTaskID >= MAX_TASK_COUNT)
				{
					_lastTaskID = 0;
				}

				DateTime expiresAt = DateTime.MaxValue;
				DateTime taskThreshold = DateTime.MaxValue;

				// A zero wait time leaves both times at DateTime.MaxValue, so the task never
				// expires and only runs once it is ready.
				if (maxWaitTime != TimeSpan.Zero)
				{
					DateTime timenow = DateTime.UtcNow;
					expiresAt = timenow.Add(maxWaitTime);

					// Example: a 10 s wait with 0.8 sets the threshold 2 s before expiry, 8 s
					// after enqueue. Values of 1 or more clamp the threshold to expiry.
					if (taskThresholdPercentage < 1)
					{
						taskThreshold = expiresAt - TimeSpan.FromMilliseconds((1 - taskThresholdPercentage) * maxWaitTime.TotalMilliseconds);
					}
					else
					{
						taskThreshold = expiresAt;
					}
				}

				var tracker = new PendingItem
				{
					IsReady = preExecute,
					OnReady = taskAction,
					OnExpired = taskExpiredAction,
					OnThreshold = taskThresholdAction,
					ExpiresAt = expiresAt,
					ThresholdAt = taskThreshold,
					ThresholdFired = false
				};

				_taskTrackerLookUp[_lastTaskID] = tracker;
				taskID = _lastTaskID;
			}

			//Startup Timer only if not running already
			StartTimer();

			return taskID;
		}

		public void Cancel(int taskToRemove)
		{
			lock (_taskTrackerLookUp)
			{
				_taskTrackerLookUp.Remove(taskToRemove);
			}
		}

		private void StartTimer()
		{
			System.Threading.Timer? timer;

			lock (_taskTrackerLookUp)
			{
				// At most one timer runs at a time; _timerExecuting is only set and cleared under
				// the lock.
				if (_timerExecuting)
				{
					return;
				}

				_timerExecuting = true;
			}

			timer = null;
			// The timer is one-shot and re-armed after each pass, so passes never overlap even if
			// actions are slow.
			timer = new System.Threading.Timer(o =>
			{
				//Check if a task should be triggered
				MakeExecutionForAllOutOfTime();

				lock (_taskTrackerLookUp)
				{
					//Check if there are no more tasks waiting
					if (_taskTrackerLookUp.Count <= 0)
					{
						_timerExecuting = false;
						timer!.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
						timer.Dispose();
					}
					else
					{
						timer!.Change(_timerRefreshPeriod, System.Threading.Timeout.Infinite);
					}
				}
			}, null, _timerRefreshPeriod, System.Threading.Timeout.Infinite);
		}

		/// <summary>
		/// Check if a task is out of time or ready, if so call its action
		/// Also check if a task has passed its threshold, and if so call its threshold action once
		/// </summary>
		private void MakeExecutionForAllOutOfTime()
		{
			var executionList = new List<Action>();

			lock (_taskTrackerLookUp)
			{
				var taskIDList = new List<int>();
				//Check if any tasks are out of time

				foreach (int taskID in _taskTrackerLookUp.Keys)
				{
					PendingItem tracker = _taskTrackerLookUp[taskID];

					//CheckTimeOutTask:
					if (DateTime.UtcNow > tracker.ExpiresAt)
					{
						taskIDList.Add(taskID);
						executionList.Add(tracker.OnExpired);
					}
					else
					{
						//CheckPreExecute:
						if (tracker.IsReady())
						{
							taskIDList.Add(taskID);
							executionList.Add(tracker.OnReady);
						}
						//CheckTaskThreshold:
						else if (!tracker.ThresholdFired)
						{
							DateTime timenow = DateTime.UtcNow;

							if (tracker.ThresholdAt != null && timenow > tracker.ThresholdAt)
							{
								executionList.Add(tracker.OnThreshold);
								tracker.ThresholdFired = true;
							}
						}
					}
				}

				//Remove task IDs that need to be executed
				foreach (int taskIDToRemove in taskIDList)
				{
					_taskTrackerLookUp.Remove(taskIDToRemove);
				}
			}

			// Actions run after the lock is released, so they can call Enqueue or Cancel without
			// deadlocking.
			foreach (Action exeTask in executionList)
			{
				exeTask?.Invoke();
			}
		}

		private class PendingItem
		{
			public Func<bool> IsReady;
			public Action OnReady;
			public Action? OnExpired;
			public Action OnThreshold;
			public DateTime ExpiresAt;
			public DateTime? ThresholdAt;
			public bool ThresholdFired;
		}
	}
}

#nullable restore
