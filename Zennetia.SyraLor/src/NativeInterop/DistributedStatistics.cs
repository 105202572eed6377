/*
 * Keeps aggregated statistics in a shared object store, with a local statistics store in front of
 * it as a cache. Reads try the local store first and fall back to the object store; writes go to
 * both. A timer keeps this server's entry in a shared servers directory up to date. Once a day a
 * background task merges the previous day's statistics from every listed server, tags the result
 * with a Final or Non-final header, and stores both the result and the list of servers that
 * contributed. Keys are copied before they are changed, and this server's identifier is cleared
 * from keys sent to the local store; GenerateObjectKey puts it back when it builds object paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream.Server;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Collation = Zennetia.SyraLor.GeoStream.Server.Statistics.Collation;
using static Zennetia.SyraLor.GeoStream.Server.Statistics;

namespace NativeInterop
{
	internal class DistributedStatistics : StatisticsStoreBase
	{
		/// <summary>
		/// Virtual clock used for every time comparison here; the setter does nothing, so a
		/// subclass must override the getter to change the time.
		/// </summary>
		internal virtual DateTime CurrentTime { get { return DateTime.UtcNow; } set { } }

		public DistributedStatistics(ILogger logger, string statisticsType, StatisticsStoreBase aggregatesSource, IDataStore<string> objectStore,
			BinaryOperation<string, DateTime, string> deltasGetter)
			: base(statisticsType)
		{
			Distributed = true;
			this.logger = logger;
			this.aggregatesSource = aggregatesSource;
			// The wrapped store is marked distributed as well as this one, so both act as parts of
			// the same distributed setup.
			this.aggregatesSource.Distributed = true;
			this.objectStore = objectStore;
			this.deltasGetter = deltasGetter;

			// Fires at once and then every 9 minutes 55 seconds, so this server's entry is written
			// soon after startup and kept current after that.
			serverRunningTimer = new Timer(ServerRunningTimerElapsed, null, TimeSpan.Zero, new TimeSpan(0, 9, 55));

			var r = new Random();
			int halfDay = 720;
			// The first daily aggregation starts at a random minute from 0 to 719, so servers
			// started together spread their first runs over twelve hours. After that it repeats
			// every 24 hours.
			int firstAggregationMinutes = r.Next(0, halfDay);
			dayAggregationTimer = new Timer(ScheduleAggregationOfPreviousDay, null, TimeSpan.FromMinutes(firstAggregationMinutes), TimeSpan.FromDays(1));

			AppDomain.CurrentDomain.DomainUnload += ApplicationShutdown;
		}

		public override void Remove(StatisticsCacheKey statistics)
		{
			// The local store is given the converted key, while the object path is built from the
			// original key. An entry for this server is therefore removed from both stores.
			aggregatesSource.Remove(InStatistics(statistics));

			string datastoreEntryKey = GenerateObjectKey(statistics);
			objectStore.Delete(datastoreEntryKey);
		}

		public override void RemoveRange(List<StatisticsCacheKey> statisticsList)
		{
			foreach (var statistics in statisticsList) {
				aggregatesSource.Remove(InStatistics(statistics));
			}

			List<string> objectKeys = new List<string>();
			foreach (var statistics in statisticsList) {
				objectKeys.Add(GenerateObjectKey(statistics));
			}
			// Local removals happen one key at a time, but the object store gets a single batch
			// delete for all the keys.
			objectStore.Delete(objectKeys);
		}

		/// <summary>
		/// Returns true when the content exists locally or in the object store. Content found only
		/// in the object store is copied into the local store when the key is not current or
		/// recent. AggregateAndStore treats false as expired and aggregates again.
		/// </summary>
		public override bool TryStore(StatisticsCacheKey statisticsKey)
		{
			if (aggregatesSource.TryStore(InStatistics(statisticsKey))) {
				return true;
			}
			string storedContent = GetStoredContent(statisticsKey);
			if (storedContent == null) {
				return false;
			}
			if (!statisticsKey.IsCurrentOrRecent()) {
				aggregatesSource.StoreContent(InStatistics(statisticsKey), storedContent);
			}
			return true;
		}

		/// <summary>
		/// Retrieves the aggregated statistics.
		/// </summary>
		public override string GetContent(StatisticsCacheKey statisticsKey)
		{
			// Content read from the object store is cached locally only for keys that are not
			// current or recent, so data that can still change keeps being read from the shared
			// store.
			return GetContent(statisticsKey, (stats, content) => !stats.IsCurrentOrRecent());
		}

		public override string GetStoredContent(StatisticsCacheKey statisticsKey)
		{
			// Because the predicate is always false, this read never writes to the local store.
			return GetContent(statisticsKey, (stats, content) => false);
		}

		/// <summary>
		/// Checks the local store first. On a miss it tries the object store, and a failed TryGet
		/// gives null. When the predicate allows caching, a null result is stored locally as an
		/// empty string, so later reads of that key return "" instead of null.
		/// </summary>
		private string GetContent(StatisticsCacheKey statisticsKey, Func<StatisticsCacheKey, string, bool> predicate)
		{
			string aggregatedStats = aggregatesSource.GetContent(InStatistics(statisticsKey));
			if (aggregatedStats == null) {
				string objectKey = GenerateObjectKey(statisticsKey);
				if (!objectStore.TryGet(objectKey, out aggregatedStats)) {
					aggregatedStats = null;
				}

				// If we read statistics from the object store, then cache it to avoid further object store reads
				if (predicate(statisticsKey, aggregatedStats)) {
					aggregatesSource.StoreContent(InStatistics(statisticsKey), aggregatedStats ?? string.Empty);
				}
			}
			return aggregatedStats;
		}

		public override void StoreContent(StatisticsCacheKey statisticsKey, string aggregatedContent)
		{
			aggregatesSource.StoreContent(InStatistics(statisticsKey), aggregatedContent);
			// Besides the local write, the content is also written to the object store, so other
			// servers can read it.
			DerivedCaching(statisticsKey, aggregatedContent);
		}

		/// <summary>
		/// Stores final statistics in the local source only.
		/// </summary>
		public override void StoreInner(StatisticsCacheKey statisticsKey, string aggregatedContent)
		{
			aggregatesSource.StoreContent(InStatistics(statisticsKey), aggregatedContent);
		}

		/// <summary>
		/// Copies content that already exists locally to the object store, and does nothing if the
		/// local store has no entry.
		/// </summary>
		public override void CacheFromInner(StatisticsCacheKey statisticsKey)
		{
			string aggregatedContent = aggregatesSource.GetContent(InStatistics(statisticsKey));

			if (aggregatedContent != null) {
				DerivedCaching(statisticsKey, aggregatedContent);
			}
		}

		private void DerivedCaching(StatisticsCacheKey statisticsKey, string aggregatedContent)
		{
			// The content goes to the object store under its own key.
			StoreCollation(statisticsKey, aggregatedContent);

			// If this collation is a two-hour-collation, and the server is not this one
			if (statisticsKey.CollationLevel == Collation.TwoHourCollation
			   && (statisticsKey.Server == null || !statisticsKey.Server.Equals(ThisServer))) {
				// For a two-hour total with no page name, belonging to another server or to no
				// server, that server's day entry is set to LocalHeader. AggregateEntries then
				// fetches that day through deltasGetter instead of using stored content.
				if (statisticsKey.PageName == null) {
					var source = new StatisticsCacheKey(statisticsKey.Date, Collation.DayCollation);
					source.Server = statisticsKey.Server;
					StoreCollation(source, LocalHeader);
				}
			}
		}

		private void ScheduleAggregationOfPreviousDay(object ignored)
		{
			AttemptAggregationOfPreviousDay();
		}

		private void ServerRunningTimerElapsed(object ignored)
		{
			SignalServerRunning();
		}

		private void ApplicationShutdown(object sender, EventArgs e)
		{
			// Called when the application domain unloads; the running-signal timer is not passed
			// here.
			Statistics.DisposeTimer(ref dayAggregationTimer, ref aggregationTaskAdded);
		}

		/// <summary>
		/// Aggregates all data for the day before todays date.
		/// </summary>
		private void AttemptAggregationOfPreviousDay()
		{
			// The flag is 1 only while the task is being created and queued.
			Interlocked.Exchange(ref aggregationTaskAdded, 1);

			DateTime today = CurrentTime;
			// The time is moved back by maximumAggregationTime before the day is chosen. For
			// example, at 00:03 on day 10 with a zero DumpWindow, the shifted time is 23:58 on day
			// 9, so day 8 is collated.
			today = today.Subtract(maximumAggregationTime);
			var yesterday = today.AddDays(-1).Date;

			var statisticsToBeCollated = new StatisticsCacheKey(yesterday, Collation.DayCollation);


			var aggregateEntriesTask = new GenericWorkerPoolTask(WorkerPoolType.WaitIntensive, () =>
				{
					AggregateAndStore(statisticsToBeCollated);
				}, "DistributedStatsAggregationTask", TimeSpan.FromMinutes(30));

			try {
				// Queueing only adds the task to the pool; if adding it fails, the error is logged
				// and no aggregation runs until the next daily tick.
				WorkerPool.AddBackgroundTask(aggregateEntriesTask);
			}
			catch (System.Exception e) {
				logger.LogException(e, "Could not add background aggregation task to WorkerPool");
			}
			Interlocked.Exchange(ref aggregationTaskAdded, 0);
		}

		/// <summary>
		/// Returns a copy, so the caller's key is never changed. A key naming this server gets a
		/// null Server, which is the form the local store uses for its own entries.
		/// </summary>
		private StatisticsCacheKey InStatistics(StatisticsCacheKey statistics)
		{
			statistics = new StatisticsCacheKey(statistics);
			if (statistics.Server != null && statistics.Server.Equals(GetServerIdentifier())) {
				statistics.Server = null;
			}
			return statistics;
		}

		public override string AggregateAndStore(StatisticsCacheKey statisticsKey)
		{
			statisticsKey = new StatisticsCacheKey(statisticsKey);
			// The aggregate is always stored and looked up under ThisServer, whatever server the
			// caller's key named.
			statisticsKey.Server = ThisServer;

			string statisticsContent = null;
			bool aggregationExpired = !TryStore(statisticsKey);

			if (!aggregationExpired) {
				// Content is not expired only when a header parses and, for a Non-final header,
				// its timestamp is within maximumAggregationTime. For example, "Non-final
				// 1200\r\n…" gives the header "Non-final 1200". The substring starts after the
				// 9-character prefix and the space, at index 10, and reads 1200 ticks.
				statisticsContent = GetContent(statisticsKey) ?? String.Empty;

				string contentHeader = GetStatisticsHeader(statisticsContent);

				try {
					// If the content header for statistics is empty, then recalculate
					if (contentHeader.Length == 0) {
						aggregationExpired = true;
					}
					else if (contentHeader.StartsWith(NonFinalAggregationHeader)) {
						var aggregatedUntil = new DateTime(long.Parse(contentHeader.Substring(NonFinalAggregationHeader.Length + 1)));
						var timeBetweenAggregations = CurrentTime.Subtract(aggregatedUntil);

						if (timeBetweenAggregations > maximumAggregationTime) {
							aggregationExpired = true;
						}
					}
				}
				catch (Exception e) {
					// A header that cannot be parsed is logged, and the stored content is kept
					// rather than aggregated again.
					logger.LogException(e, "Failed to read aggregated statistics header \"{0}\". Are there other ImageryCaches using incompatible headers?", contentHeader);
				}
			}
			if (aggregationExpired) {
				statisticsContent = AggregateEntries(statisticsKey);
			}
			// Callers get the body without its header. If the content has no line separator, the
			// result is an empty string.
			return StripAggregationHeader(statisticsContent);
		}

		private string GetStatisticsHeader(string content)
		{
			// The header is the text before the first CRLF. With no CRLF it is empty, and
			// AggregateAndStore treats that as expired.
			int indexOfEOL = content.IndexOf(LINE_SEPARATOR);
			if (indexOfEOL < 0) {
				return string.Empty;
			}
			else {
				return content.Substring(0, indexOfEOL);
			}
		}

		private string StripAggregationHeader(string content)
		{
			int indexOfEOL = content.IndexOf(LINE_SEPARATOR);
			if (indexOfEOL < 0) {
				return string.Empty;
			}
			else {
				// For example, "Final\r\nabc" becomes "abc".
				return content.Substring(indexOfEOL + LINE_SEPARATOR.Length);
			}
		}

		/// <summary>
		/// Very CPU Intensive Action
		/// </summary>
		private string AggregateEntries(StatisticsCacheKey statisticsKey)
		{
			logger.Info("Aggregating statistics for period spanning {0} - {1}", statisticsKey.Date, statisticsKey.Date.AddMinutes((int)statisticsKey.CollationLevel));

			// Each entry name in the servers directory is used as a server name in the keys below.
			// The shared key object is changed on each pass and reset to ThisServer afterwards.
			var serverHeaders = AggregatedObjectHeaders();
			StringBuilder serversUpwithData = new StringBuilder();
			var moreStats = new StatisticsAggregator(logger);
			foreach (var server in serverHeaders) {
				statisticsKey.Server = server;
				// Reads with GetStoredContent, so the local store is not filled with other
				// servers' entries while looping.
				var eachStats = GetStoredContent(statisticsKey) ?? String.Empty;

				if (eachStats.Equals(LocalHeader)) {
					// LocalHeader means the server's day was never written in full, so its data
					// comes from the delta source instead.
					eachStats = deltasGetter(statisticsKey.Date, statisticsKey.Server) ?? String.Empty;
				}

				// Servers with no data are neither merged nor listed as contributors.
				if (eachStats.Length > 0) {
					serversUpwithData.AppendLine(server);
					moreStats.AddStatistics(eachStats);
				}
			}
			string output = moreStats.AggregatedContent();

			string statsHeader;
			// A total for a period that is still current or recent is marked Non-final with the
			// current ticks, which lets AggregateAndStore expire it after maximumAggregationTime.
			// Older totals are marked Final and are not recalculated.
			if (statisticsKey.IsCurrentOrRecent()) {
				statsHeader = NonFinalAggregationHeader + " " + this.CurrentTime.Ticks;
			}
			else {
				statsHeader = FinalAggregationHeader;
			}
			output = statsHeader + LINE_SEPARATOR + output;
			statisticsKey.Server = ThisServer;

			StoreContent(statisticsKey, output);
			// The list of contributing servers, one per line, is stored under the same key with
			// the page name "servers". GetServerContents reads this list back.
			StoreContent(GenerateUnaggregatedServersKey(statisticsKey), serversUpwithData.ToString());

			// Once day collation has been performed, need to update two hour statistics
			//   which have attempted to collate this data before it was ready.
			if (statisticsKey.CollationLevel == Collation.DayCollation) {
				UpdatedTwentyFourHoursChildren(statisticsKey);
			}

			return output;
		}

		/// <summary>
		/// One Day statistics are cached during statistics collation. 
		/// Two hour statistics are cached when they are retrieved.
		/// If a statistic is attempted to be accessed on day X, it will cascade to 12 two hour sections on day X,
		/// each attempting to collate the entries of day X. However, at this point day X is not complete, so
		/// the statistics are expired. However, within the expiry lifetime of a two-hour statistic, it will still give
		/// the incorrect results. This method removes the failed two hour statistics so that they are collated again with the correct data.
		/// </summary>
		/// <param name="updated24HourCollation"></param>
		private void UpdatedTwentyFourHoursChildren(StatisticsCacheKey updated24HourCollation)
		{
			// Covers from midnight to the last tick of the same day.
			DateTime dayEnd = updated24HourCollation.Date.Date.AddDays(1).AddTicks(-1);
			var twoHoursSinceAggregatedDay = StatsRequestHelper.BuildStatsRange(updated24HourCollation.Date.Date, dayEnd, Collation.TwoHourCollation, ThisServer);
			var twoHoursSinceAggregatedOnceAgg = new List<StatisticsCacheKey>();
			foreach (var statisticsKeyTwoHour in twoHoursSinceAggregatedDay) {
				var statisticsKeyTwoHourLocal = GenerateUnaggregatedServersKey(statisticsKeyTwoHour);
				twoHoursSinceAggregatedOnceAgg.Add(statisticsKeyTwoHourLocal);
			}
			// Both the two-hour totals and their server lists are removed, so the range removed
			// holds twice as many keys as BuildStatsRange returned.
			twoHoursSinceAggregatedDay.AddRange(twoHoursSinceAggregatedOnceAgg);

			RemoveRange(twoHoursSinceAggregatedDay);
		}


		public override List<string> ListServers()
		{
			string searchPath = AggregatedServersDirectory();

			// Entry paths are listed under "<type>/Servers/" and the prefix is cut off. Each name
			// is then resolved with ExctractServerHeader, and any whose entry cannot be read is
			// left out.
			List<string> paths = objectStore.ListObjects(searchPath, TimeSpan.FromMinutes(10));
			var output = new List<string>();
			paths.ForEach(objectPath => {
				string serverHeader = ExctractServerHeader(objectPath.Substring(searchPath.Length));
				if (serverHeader != null) {
					output.Add(serverHeader);
				}
			});
			return output;
		}

		private List<string> AggregatedObjectHeaders()
		{
			string searchPath = AggregatedServersDirectory();
			// Unlike ListServers, this keeps every name found, even one whose entry cannot be
			// read.
			List<string> paths = objectStore.ListObjects(searchPath, TimeSpan.MaxValue);
			List<string> aggregatedHeaders = new List<string>();
			foreach (var path in paths) {
				aggregatedHeaders.Add(path.Substring(searchPath.Length));
			}
			return aggregatedHeaders;
		}

		private string AggregatedServersDirectory()
		{
			return this.StatisticsType + "/" + DistributedStatistics.SERVERS_DIRECTORY + "/";
		}

		public override Dictionary<string, string> GetServerContents(StatisticsCacheKey statisticsKey)
		{
			StatisticsCacheKey serversKey = GenerateUnaggregatedServersKey(statisticsKey);
			string serversContent = GetContent(serversKey) ?? string.Empty;
			// The stored list is split on CR and LF with empty parts dropped, so the CRLF endings
			// from AppendLine give one name per line.
			string[] servers = serversContent.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			var contents = new Dictionary<string, string>();
			foreach (string server in servers) {
				contents[server] = ExctractServerHeader(server);
			}
			return contents;
		}

		/// <summary>
		/// Reads the stored entry of a server, using a cached copy while it is recent enough.
		/// </summary>
		/// <param name="serverName">The name of the server entry in the servers directory.</param>
		private string ExctractServerHeader(string serverName)
		{
			// A MinValue date makes GenerateObjectKey build the short, undated path under the
			// Servers segment.
			StatisticsCacheKey statistics = new StatisticsCacheKey(DateTime.MinValue, Collation.DayCollation);
			statistics.PageName = serverName;
			statistics.Server = SERVERS_DIRECTORY;
			string objectPath = GenerateObjectKey(statistics);

			lock (serverHeaderCache) {
				if (serverHeaderCache.ContainsKey(objectPath)) {
					// A cached entry is used until it is a day old, measured from when it was
					// cached. After that the entry is read again.
					if (this.CurrentTime.Subtract(serverHeaderCache[objectPath].ModificationDate) < (serverHeaderResilience)) {
						return serverHeaderCache[objectPath].Content;
					}
				}
			}
			// The store is read outside the lock. Two threads may both read and cache the same
			// entry, and the later write wins.
			string serverHeader = GetStoredContent(statistics);

			if (serverHeader != null) {
				lock (serverHeaderCache) {
					serverHeaderCache[objectPath] = new CachedContent(serverHeader, this.CurrentTime);
				}
			}

			return serverHeader;
		}


		private StatisticsCacheKey GenerateUnaggregatedServersKey(StatisticsCacheKey statisticsKey)
		{
			statisticsKey = new StatisticsCacheKey(statisticsKey);
			statisticsKey.Server = ThisServer;
			statisticsKey.PageName = SERVERS_DIRECTORY_ASSOCIATION;

			return statisticsKey;
		}

		private string GenerateObjectKey(StatisticsCacheKey statisticsKey)
		{
			// A null server maps back to this server's identifier, which undoes what InStatistics
			// does.
			string server = statisticsKey.Server ?? GetServerIdentifier();

			if (!DateTime.Equals(statisticsKey.Date, DateTime.MinValue)) {
				// Dated keys become "<type>/<server>/<year>/<month>/<key>.txt". MinValue dates get
				// the shorter "<type>/<server>/<key>".
				return String.Format("{0}/{1}/{2}/{3}/{4}.txt", StatisticsType, server, statisticsKey.Year, statisticsKey.Month, statisticsKey.Key);
			}
			else {
				return String.Format("{0}/{1}/{2}", StatisticsType, server, statisticsKey.Key);
			}
		}

		private void SignalServerRunning()
		{
			try {
				MarkServerRunning();
			}
			catch (Exception e) {
				// Only the first failure is logged, and the flag then stays false for the life of
				// the instance.
				if (throwExceptions) {
					logger.LogException(e, "Exception thrown while marking server as running. Further exceptions will be suppressed.");
					throwExceptions = false;
				}
			}
		}

		protected void MarkServerRunning()
		{
			string thisHost = GetServerIdentifier();
			string thisAddress = GetBaseUrl();

			string serversBase = String.Format("{0}/{1}/{2}", StatisticsType, SERVERS_DIRECTORY, thisHost);
			// Writes this server's base URL under "<type>/Servers/<identifier>". This is the
			// directory that AggregatedObjectHeaders and ListServers list.
			objectStore.Put(serversBase, DateTime.MaxValue, thisAddress);
		}

		protected virtual string GetBaseUrl()
		{
			lock (serverMonitor) {
				if (signalRunningUrl == null) {
					string applicationPath = (Statistics.CurrentRequest != null) ? Statistics.CurrentRequest.ApplicationPath : HostingEnvironment.ApplicationVirtualPath;
					string hostname = serverMonitor.Hostname;

					if (hostname == null) {
						if (Statistics.CurrentRequest != null && Statistics.CurrentRequest.Url != null) {
							Uri uri = Statistics.CurrentRequest.Url;
							hostname = uri.Scheme + Uri.SchemeDelimiter + uri.Host;
							if (uri.Port != 80) {
								hostname += ":" + uri.Port;
							}
						}
						else {
							hostname = "http://localhost";
						}
					}
					else {
						hostname = "http://" + hostname;
					}

					signalRunningUrl = hostname + applicationPath;
				}
			}
			return signalRunningUrl;
		}

		protected virtual string GetServerIdentifier()
		{
			lock (serverMonitor) {
				if (selfHeader == null) {
					// Computed once under the lock and reused. When the monitor has no identifier,
					// "unknown" is used.
					string uniqueIdentifier = serverMonitor.UniqueIdentifier ?? "unknown";
					selfHeader = uniqueIdentifier + Statistics.ServerDirectoryTag;
				}
			}
			return selfHeader;
		}

		private void StoreCollation(StatisticsCacheKey statisticsKey, string statistics)
		{
			string path = GenerateObjectKey(statisticsKey);
			try {
				// Stored with DateTime.MaxValue as the second argument, the same as
				// MarkServerRunning. Any exception from the store is caught and not passed on.
				objectStore.Put(path, DateTime.MaxValue, statistics);
			}
			catch {
				// nothing
			}
		}

		/// <summary>
		/// Whether to warn that an exception was produced (instead of silently hiding)
		/// </summary>
		/// <summary>
		/// Stored as a server's day entry while its statistics for that day are kept only locally.
		/// </summary>
		private const string LocalHeader = "LocalOnly";
		private bool throwExceptions = true;
		private IServer serverMonitor = Server.Instance;
		private string selfHeader = null;
		private string signalRunningUrl = null;
		private Timer serverRunningTimer;
		private Timer dayAggregationTimer;


		private int aggregationTaskAdded = 0;
		/// <summary>
		/// Serves two purposes: it moves back the time used to pick yesterday, and it sets how long
		/// a Non-final total stays valid.
		/// </summary>
		private readonly TimeSpan maximumAggregationTime = TimeSpan.FromMinutes(5) + Statistics.DumpWindow;

		/// <summary>
		/// Maps object paths to server entries with the time they were cached. Every access locks
		/// the dictionary itself.
		/// </summary>
		private Dictionary<string, CachedContent> serverHeaderCache = new Dictionary<string, CachedContent>();
		private const string SERVERS_DIRECTORY = "Servers";
		private readonly TimeSpan serverHeaderResilience = TimeSpan.FromDays(1.0);

		private const string FinalAggregationHeader = "Final";
		private const string NonFinalAggregationHeader = "Non-final";
		/// <summary>
		/// Separates the aggregation header from the body in stored totals.
		/// </summary>
		private const string LINE_SEPARATOR = "\r\n";

		/// <summary>
		/// Page name of the entries that list the servers which contributed to a collation
		/// </summary>
		private const string SERVERS_DIRECTORY_ASSOCIATION = "servers";


		internal IDataStore<string> objectStore;
		StatisticsStoreBase aggregatesSource;
		private readonly BinaryOperation<string, DateTime, string> deltasGetter;
		internal ILogger logger;

		/// <summary>
		/// Holds a server entry together with the time it was cached, which ExctractServerHeader
		/// uses to decide when to read it again.
		/// </summary>
		private class CachedContent
		{
			public CachedContent(string content, DateTime modificationDate)
			{
				Content = content;
				ModificationDate = modificationDate;
			}

			public string Content { get; set; }

			public DateTime ModificationDate { get; private set; }
		}
	}
}
