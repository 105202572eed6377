using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.Traffic
{
    /// <summary>
    /// Does one off fetching and storing of traffic from various sources
    /// </summary>
    public class TrafficFetcher
    {
        internal List<TrafficSourceEntry> sources;

        /// <summary>
        /// Amount of time to wait between failed asynchronous fetches.
        /// </summary>
        static readonly TimeSpan AsyncFailureDelayMin = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Maximum amount of time to wait between failed asynchronous fetches.
        /// </summary>
        static readonly TimeSpan AsyncFailureDelayMax = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Creates an instance of the traffic fetcher class
        /// </summary>
        public TrafficFetcher()
        {
            sources = new List<TrafficSourceEntry>();
        }

        private EventHandler _TrafficUpdated;
        /// <summary>
        /// Event raised when traffic has updated from one of the sources
        /// </summary>
        public event EventHandler TrafficUpdated
        {
            // The event is combined without a lock. Each attempt builds a new delegate from the
            // value read, then publishes it only if the field still holds that value. Otherwise it
            // retries with the value another thread stored, so concurrent subscriptions are never
            // lost.
            add
            {
                EventHandler initial, latest = _TrafficUpdated;
                do
                {
                    initial = latest;
                    var final = (EventHandler)Delegate.Combine(initial, value);
                    latest = Interlocked.CompareExchange(ref _TrafficUpdated, final, initial);
                } while (latest != initial);
            }
            // This mirrors the add accessor, so a concurrent add or remove is not overwritten by a
            // stale read.
            remove
            {
                EventHandler initial, latest = _TrafficUpdated;
                do
                {
                    initial = latest;
                    var final = (EventHandler)Delegate.Remove(initial, value);
                    latest = Interlocked.CompareExchange(ref _TrafficUpdated, final, initial);
                } while (latest != initial);
            }
        }

        /// <summary>
        /// Retrieves the latest set of Traffic information.  Will poll all
        /// traffic sources for the most up to date information.
        /// </summary>
        /// <returns>Traffic</returns>
        public Traffic GetLatestTraffic()
        {
            // A timeout of -1 milliseconds means wait indefinitely, both for Monitor.TryEnter and
            // for WaitHandle.WaitOne.
            return GetLatestTraffic(TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Retrieves the latest set of Traffic information.  Will poll all
        /// traffic sources for the most up to date information.
        /// </summary>
        /// <returns>Traffic</returns>
        [Obsolete("RoutingTime is not used, please use GetLatestTraffic()")]
        public Traffic GetLatestTraffic(DateTime routingTime)
        {
            return GetLatestTraffic();
        }

        /// <summary>
        /// Retrieves the currently held set of Traffic information and starts
        /// updating all traffic sources without waiting for them.
        /// </summary>
        /// <returns>Traffic</returns>
        public Traffic GetLatestTrafficAsync()
        {
            return GetTrafficAsyncInternal(AsyncFailureDelayMax);
        }

        /// <summary>
        /// Retrieves the currently held set of Traffic information and starts
        /// updating all traffic sources without waiting for them.
        /// </summary>
        /// <returns>Traffic</returns>
        [Obsolete("RoutingTime is not used, please use GetLatestTrafficAsync()")]
        public Traffic GetLatestTrafficAsync(DateTime RoutingTime)
        {
            return GetLatestTrafficAsync();
        }

        /// <summary>
        /// The snapshot is built before any refresh starts, so it holds only data already present.
        /// Refreshes started below show up in later calls and through TrafficUpdated.
        /// </summary>
        internal Traffic GetTrafficAsyncInternal(TimeSpan TrafficScheduleInterval)
        {
            // Entries whose source instance has not been created yet are left out rather than
            // passed on as null.
            var returnVal = new Traffic(sources.ConvertAll(ts => ts.trafficSource)
                                                       .FindAll(ts => ts != null)
                                                       .ToArray(), GetExpiry());
            foreach (var _trafficSource in sources)
            {
                _trafficSource.BeginGetTraffic(_TrafficUpdated, false, TrafficScheduleInterval);
            }

            return returnVal;
        }

        /// <summary>
        /// Retrieves the latest set of Traffic information.  Will poll all
        /// traffic sources for the most up to date information.
        /// </summary>
        /// <param name="timeout">
        /// Maximum amount of time to wait for the traffic information to update
        /// </param>
        /// <returns>Traffic</returns>
        public Traffic GetLatestTraffic(TimeSpan timeout)
        {
            var started = DateTime.UtcNow;
            if (!Monitor.TryEnter(this, timeout))
            {
                throw new TimeoutException("Timed out waiting for lock");
            }

            try
            {
                if (sources.Count == 0)
                {
                    // With no sources, the expiry is DateTime.MaxValue, so the empty snapshot
                    // never expires.
                    return new Traffic(new IGenericTrafficSource[0], GetExpiry());
                }
                // A zero limit means no waiting. It returns the data currently held and starts
                // background refreshes with a zero interval.
                if (timeout.Ticks == 0)
                {
                    return GetTrafficAsyncInternal(timeout);
                }
                // Time spent waiting for the lock counts against the caller's limit. Only positive
                // limits are reduced, so the infinite -1 value passes through unchanged.
                if (timeout.TotalMilliseconds > 0)
                {
                    var elapsed = (DateTime.UtcNow - started);
                    timeout -= elapsed;

                    // The remainder is clamped to 1 ms so it never reaches zero or goes negative.
                    // A negative value other than -1 would be rejected by WaitOne, and zero would
                    // skip waiting entirely. For example, a 5 s limit with 4.9999 s spent on the
                    // lock leaves 0.1 ms, which becomes 1 ms.
                    if (timeout.TotalMilliseconds < 1)
                    {
                        timeout = TimeSpan.FromMilliseconds(1);
                    }
                }
                return GetLatestTrafficAndBlock(timeout);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Retrieves the latest set of Traffic information.  Will poll all
        /// traffic sources for the most up to date information.
        /// </summary>
        /// <param name="routingTime">
        /// Not used.
        /// </param>
        /// <param name="timeout">
        /// Maximum amount of time to wait for the traffic information to update
        /// </param>
        /// <returns>Traffic</returns>
        [Obsolete("RoutingTime is not used, please use GetLatestTraffic(TimeSpan timeout)")]
        public Traffic GetLatestTraffic(DateTime routingTime, TimeSpan timeout)
        {
            return GetLatestTraffic(timeout);
        }

        Traffic GetLatestTrafficAndBlock(TimeSpan TrafficScheduleInterval)
        {
            var tasks = new INativeTrafficSource[sources.Count];
            var remaining = sources.Count;

            var exceptions = new List<Exception>();
            var failedSources = new List<TrafficSourceEntry>();

            var completed = new ManualResetEvent(false);

            for (var i = 0; i < sources.Count; i++)
            {
                // Each closure gets its own copy of the index. The for loop variable is shared,
                // and it will have moved on by the time the queued delegate runs.
                var _i = i;
                var updateDelegate = new MethodInvoker(() =>
                    {
                        var trafficSource = sources[_i];
                        try
                        {
                            trafficSource.BeginGetTraffic(_TrafficUpdated, true,
                                                          TrafficScheduleInterval);
                        }
                        catch (Exception e)
                        {
                            lock (exceptions)
                            {
                                exceptions.Add(e);
                                failedSources.Add(trafficSource);
                            }
                            this.sources[_i].Logger.LogException(e, "Exception fetching traffic");
                        }
                    });
                // When the call completes, run this, and decrement the number of outstanding calls
                updateDelegate.BeginInvoke(ar =>
                    {
                        // EndInvoke is called so any exception the delegate threw is observed and
                        // the async call's resources are released.
                        updateDelegate.EndInvoke(ar);
                        tasks[_i] = sources[_i].trafficSource;
                        // If we're the last call to complete,
                        // Set the ManualResetEvent to make WaitOne return.
                        if (Interlocked.Decrement(ref remaining) == 0)
                            completed.Set();
                    }, null);
            }

            // If the wait runs out, sources still running keep going in the background. The
            // message lists the sources whose slot in tasks is still null.
            if (!completed.WaitOne(TrafficScheduleInterval, false))
            {
                throw new TimeoutException(string.Format("Timed out after {0:0.00} seconds\n{1}", TrafficScheduleInterval.TotalSeconds, GetFailedTrafficSources(tasks)));
            }
            // A failed source aborts the call only if it has no data at all, or if its data is
            // past expiresAt. Otherwise its older data is still included and the error is
            // only logged. The first exception recorded becomes the inner exception.
            if (exceptions.Count > 0)
            {
                foreach (var ts in failedSources)
                {
                    if (ts.trafficSource == null || DateTime.UtcNow > ts.expiresAt)
                    {
                        throw new TrafficException(string.Format("Error fetching traffic\n{0}", GetFailedTrafficSources(tasks)), exceptions[0]);
                    }
                }
            }
            // Null slots are left out of the snapshot. The expiry is the earliest across all
            // sources.
            return new Traffic(ArrayUtils.FindAll(tasks, x => x != null), GetExpiry());
        }
        /// <summary>
        /// tasks is indexed in the same order as sources, so position i in each refers to the same
        /// entry.
        /// </summary>
        string GetFailedTrafficSources(IList<INativeTrafficSource> tasks)
        {
            // This lock serializes callers that build the report from the same tasks array.
            lock (tasks)
            {
                var sb = new System.Text.StringBuilder();
                for (var i = 0; i < sources.Count; i++)
                {

                    if (tasks[i] == null)
                    {
                        var s = sources[i];
                        sb.AppendFormat("Failed to update {0}", s.type.FullName);
                        if (!string.IsNullOrEmpty(s.url))
                        {
                            sb.AppendFormat(" from {0}", s.url);
                        }
                        sb.AppendLine();
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Stores a network held IGenericTrafficSource in an internal list.  This
        /// will have traffic to/from/through the source updated when
        /// GetLatestTraffic or GetLatestTrafficAsync are called.
        /// </summary>
        /// <param name="trafficSource">
        /// An instance of an IGenericTrafficSource that is network held.
        /// </param>
        public void AddSource(IGenericTrafficSource trafficSource)
        {
            // A zero expiry is passed through to the entry. This overload keeps the given instance
            // and records no URL.
            AddSource(trafficSource, TimeSpan.Zero);
        }

        /// <summary>
        /// Stores a network held IGenericTrafficSource in an internal list.  This
        /// will have traffic to/from/through the source updated when
        /// GetLatestTraffic or GetLatestTrafficAsync are called.
        /// </summary>
        /// <param name="trafficSource">
        /// An instance of an IGenericTrafficSource that is network held.
        /// </param>
        /// <param name="expiry">
        /// The amount of time the source can hold data for, the source will
        /// refetch data if it is still being used after this time.
        /// </param>
        public void AddSource(IGenericTrafficSource trafficSource, TimeSpan expiry)
        {
            // The entry's type comes from the instance's runtime type, so GetSourcesByType and
            // RemoveSourcesByType match on that exact type.
            sources.Add(new TrafficSourceEntry("", expiry,
                                                  trafficSource.GetType(),
                                                  trafficSource, null, null,
                                                  SyraLor.Diagnostics.Log.Logger));
        }

        /// <summary>
        /// Stores a URL of a network source in an internal list.  This will
        /// have traffic to/from/through the source updated when
        /// GetLatestTraffic or GetLatestTrafficAsync are called.
        /// </summary>
        /// <param name="url">
        /// The URL of the source of traffic.
        /// </param>
        /// <param name="type">
        /// The type of Traffic Source.  This will be a type that implements
        /// ITrafficSource
        /// </param>
        /// <param name="expiry">
        /// The amount of time the source can hold data for, the source will
        /// refetch data if it is still being used after this time.
        /// </param>
        /// <param name="zipFunction">
        /// A function that takes a Stream of zipped traffic data and will
        /// return a Stream of the unzipped data.
        /// </param>
        public void AddSource(string url, Type type, TimeSpan expiry, HandleDataDelegate zipFunction)
        {
            AddSource(url, type, expiry, zipFunction, null);
        }

        /// <summary>
        /// Stores a URL of a network source in an internal list.  This will
        /// have traffic to/from/through the source updated when
        /// GetLatestTraffic or GetLatestTrafficAsync are called.
        /// </summary>
        /// <param name="url">
        /// The URL of the source of traffic.
        /// </param>
        /// <param name="type">
        /// The type of Traffic Source.  This will be a type that implements
        /// ITrafficSource
        /// </param>
        /// <param name="expiry">
        /// The amount of time the source can hold data for, the source will
        /// refetch data if it is still being used after this time.
        /// </param>
        /// <param name="zipFunction">
        /// A function that takes a Stream of zipped traffic data and will
        /// return a Stream of the unzipped data.
        /// </param>
        /// <param name="credentials">
        /// Credentials to use for this traffic source.
        /// </param>
        public void AddSource(string url, Type type, TimeSpan expiry,
                              HandleDataDelegate zipFunction, ICredentials credentials)
        {
            AddSourceInternal(url, type, expiry, zipFunction, credentials, SyraLor.Diagnostics.Log.Logger);
        }

        /// <summary>
        /// Stores a URL of a network source in an internal list.  This will
        /// have traffic to/from/through the source updated when
        /// GetLatestTraffic or GetLatestTrafficAsync are called.
        /// </summary>
        /// <param name="url">
        /// The URL of the source of traffic.
        /// </param>
        /// <param name="type">
        /// The type of Traffic Source.  This will be a type that implements
        /// ITrafficSource
        /// </param>
        /// <param name="expiry">
        /// The amount of time the source can hold data for, the source will
        /// refetch data if it is still being used after this time.
        /// </param>
        /// <param name="zipFunction">
        /// A function that takes a Stream of zipped traffic data and will
        /// return a Stream of the unzipped data.
        /// </param>
        /// <param name="credentials">
        /// Credentials to use for this traffic source.
        /// </param>
        /// <param name="logger">A Logger to log fetch activities to.</param>
        internal void AddSourceInternal(string url, Type type, TimeSpan expiry,
                              HandleDataDelegate zipFunction, ICredentials credentials, Diagnostics.ILogger logger)
        {
            // No instance is supplied here. The entry holds the URL, type, unzip function and
            // credentials, and a null trafficSource is skipped until it has one.
            sources.Add(new TrafficSourceEntry(url, expiry, type, null, zipFunction, credentials, logger));
        }

        public void InsertSource(ITrafficSource source, int pos)
        {
            var entry = new TrafficSourceEntry("", TimeSpan.Zero, null, source, null, null, SyraLor.Diagnostics.Log.Logger);
            // pos must lie between 0 and the current count, or List.Insert throws. This entry has
            // no type, so type-based lookup and removal never match it.
            sources.Insert(pos, entry);
        }

        /// <summary>
        /// Every entry is scanned, so when several share a URL the last one wins. The result is
        /// null if none match, or if the match has no instance yet.
        /// </summary>
        public ITrafficSource GetSourceByURL(string url)
        {
            ITrafficSource trafficSource = null;

            foreach (var source in sources)
            {
                if (source.url == url)
                    trafficSource = (ITrafficSource)source.trafficSource;
            }

            return trafficSource;
        }

        /// <summary>
        /// Removes a network source of traffic with a given URL from the
        /// internal list stored internally that will be used in calls to
        /// GetLatestTraffic and GetLatestTrafficAsync
        /// </summary>
        /// <param name="trafficSourceUrl">
        /// The URL of the source to remove
        /// </param>
        public void RemoveSourcesByUrl(string trafficSourceUrl)
        {
            // URL comparison is an exact, case-sensitive string match. Sources added by instance
            // have an empty URL and are all removed by an empty argument.
            sources.RemoveAll(delegate(TrafficSourceEntry source) { return source.url == trafficSourceUrl; });
        }

        /// <summary>
        /// Retrieves all sources of a specific type
        /// </summary>
        public List<ITrafficSource> GetSourcesByType(Type type)
        {
            var sourcesByType = new List<ITrafficSource>();

            foreach (var source in sources)
            {
                // Types must be equal exactly; subclasses and interfaces do not match. An entry
                // without an instance adds a null to the result.
                if (source.type == type)
                {
                    sourcesByType.Add((ITrafficSource)source.trafficSource);
                }
            }

            return sourcesByType;
        }

        /// <summary>
        /// Removes a network source of traffic with a given type from the
        /// internal list stored internally that will be used in calls to
        /// GetLatestTraffic and GetLatestTrafficAsync
        /// </summary>
        /// <param name="trafficSourceType">
        /// The Type of the source to remove
        /// </param>
        public void RemoveSourcesByType(Type trafficSourceType)
        {
            sources.RemoveAll(delegate(TrafficSourceEntry source) { return source.type == trafficSourceType; });
        }

        public DateTime GetExpiry()
        {
            // Starts at MaxValue, so the result is the earliest expiry of any source, or MaxValue
            // if there are none.
            var result = DateTime.MaxValue;

            foreach (var source in sources)
            {
                var expiry = source.GetExpiryTime();
                if (expiry < result) result = expiry;
            }

            return result;
        }

        /// <summary>
        /// Each source gets its own refresh loop on the thread pool. Every run schedules the next
        /// one, so the loops keep going with no stop condition.
        /// </summary>
        internal void QueuePrefetch(TimeSpan scheduleInterval)
        {
            foreach (var trafficSource in sources)
            {
                ThreadPool.QueueUserWorkItem(x => UpdateRefreshingTraffic(trafficSource, scheduleInterval));
            }
        }

        private void UpdateRefreshingTraffic(TrafficSourceEntry trafficSource, TimeSpan trafficScheduleInterval)
        {
            var prefetchSlack = TimeSpan.FromSeconds(30);
            // Maximum amount of time to wait between failed pre-fetch attempts.
            var prefetchFailureDelayMax = TimeSpan.FromSeconds(120);
            TimeSpan delay;

            try
            {
                trafficSource.BeginGetTraffic(_TrafficUpdated, true, trafficScheduleInterval, true);

                var expiry = trafficSource.GetExpiryTime();
                // Delay until 30 seconds before the traffic expires, but never
                // less than AsyncFailureDelayMin.
                var timeUntilPrefetch = expiry - DateTime.UtcNow - prefetchSlack;
                delay = timeUntilPrefetch > AsyncFailureDelayMin ? timeUntilPrefetch : AsyncFailureDelayMin;

                // Reset the prefetch failure delay factor.
                trafficSource.PrefetchFailureDelayFactor = 0;
            }
            catch (Exception ex)
            {
                trafficSource.Logger.LogException(ex, "Exception pre-fetching traffic");

                // If we took too many failures in a row, stop backing off further
                // and wait prefetchFailureDelayMax instead.
                var tempDelay = TimeSpan.FromSeconds(Math.Pow(2, trafficSource.PrefetchFailureDelayFactor));
                if (tempDelay > prefetchFailureDelayMax)
                {
                    delay = prefetchFailureDelayMax;
                }
                else
                {
                    delay = tempDelay;
                    trafficSource.PrefetchFailureDelayFactor++;
                }
                
            }

            // timer is declared before it is assigned so the callback can reach it and dispose it.
            // The period of -1 ms makes it fire once, and the callback schedules the next run with
            // a new timer.
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer((e) =>
                {
                    UpdateRefreshingTraffic(trafficSource, trafficScheduleInterval);
                    timer.Dispose();
                }, null, delay, TimeSpan.FromMilliseconds(-1));
        }
    }
}
