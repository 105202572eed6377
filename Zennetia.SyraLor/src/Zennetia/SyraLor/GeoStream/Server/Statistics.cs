using System;
using System.Threading;
using System.Collections.Generic;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.Database;
using System.Configuration;
using System.Web;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public class Statistics
    {
        public enum Collation
        {
            /// <summary>
            /// Values are collation lengths in minutes: 120 and 1440.
            /// </summary>
            TwoHourCollation = 2*60, //all stats
            DayCollation = 24*60   //thousands stats
        }

        public const int MinutesPerDay = 1440;
        public const int IntervalSizeMinutes = 5;
        public const string AllServersAggregated = "Aggregated";
        public const string ThisServer = "This Server";
        internal readonly static TimeSpan DumpInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Twice DumpInterval, which is 60 seconds.
        /// </summary>
        internal readonly static TimeSpan DumpWindow = DumpInterval.Add(DumpInterval);
        const double MinSuccessRateTolerance = 0.95;
        ILogger logger;
        readonly object statLock = new object();

        #region Fields

        /// <summary>
        /// One slot per five-minute block of the day: 1440 / 5 = 288 slots, indexed by time of day
        /// only, so the same slot is reused every day.
        /// </summary>
        StatBlock[] stats = new StatBlock[MinutesPerDay / IntervalSizeMinutes];
        List<string> recordNames;
        Timer dumperTimer;
        int currentStatIndex;
        int dumping;
        const string statsPluginKey = "DatabaseStatsStoragePlugin";

        string title;
        List<StatView> statViews;
        internal event Action<StatBlock> BlockRotated = delegate { };
        internal readonly List<StatsActions> sources = new List<StatsActions>();

        List<PrimaryTag> allPrimaryTags;
        List<SecondaryTag> allSecondaryTags;
        Set<PrimaryTag> defaultPrimaryTags;
        Set<SecondaryTag> defaultSecondaryTags;
        Dictionary<SecondaryTag, Set<PrimaryTag>> secondaryToPrimaryTags;

        #endregion

        #region Properties

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        internal List<StatView> StatViews
        {
            get { return statViews;  }
            private set { statViews = value; }
        }

        internal List<PrimaryTag> AllPrimaryTags
        {
            get { return allPrimaryTags; }
            set { allPrimaryTags = value; }
        }

        internal List<SecondaryTag> AllSecondaryTags
        {
            get { return allSecondaryTags; }
            set { allSecondaryTags = value; }
        }

        internal Set<PrimaryTag> DefaultPrimaryTags
        {
            get { return defaultPrimaryTags; }
            set { defaultPrimaryTags = value; }
        }

        internal Set<SecondaryTag> DefaultSecondaryTags
        {
            get { return defaultSecondaryTags; }
            set { defaultSecondaryTags = value; }
        }

        internal Dictionary<SecondaryTag, Set<PrimaryTag>> SecondaryToPrimaryTags
        {
            get { return secondaryToPrimaryTags; }
            set { secondaryToPrimaryTags = value; }
        }

        /// <summary>
        /// The addresses of the running servers that share their statistics with this one.
        /// </summary>
        internal static List<string> GetAllLiveServerURLs()
        {
            var urls = new List<string>();
            foreach (var source in GeoStreamStatistics.Collector.sources)
            {
                if (source.GetRunningServerUrlsAction != null)
                    urls.AddRange(source.GetRunningServerUrlsAction());
            }
            return urls;
        }

        public static HttpRequest CurrentRequest { get; set; }
        internal int MinMaxIntervalSize
        {
            get
            {
                if (sources.Count > 0)
                {
                    // Smallest CacheMaxAge over all sources, in whole minutes. It is int.MaxValue
                    // when there are no sources.
                    return (int)ArrayUtils.Min(sources.ConvertAll(o => o.CacheMaxAge.TotalMinutes), m => m);
                }
                else
                {
                    return int.MaxValue;
                }
            }
        }

        internal int MaxMinIntervalSize
        {
            get
            {
                if (sources.Count > 0)
                {
                    // Largest CacheExpiry over all sources, in whole minutes. It is 1 when there
                    // are no sources.
                    return (int)ArrayUtils.Max(sources.ConvertAll(o => o.CacheExpiry.TotalMinutes), m => m);
                }
                else
                {
                    return 1;
                }
            }
        }

        internal static string ServerDirectoryTag
        {
            get
            {
                const int maxIdLength = 100;
                string id = StringUtil.ToAlphanumericLower(AppDomain.CurrentDomain.BaseDirectory);
                
                // Keeps the tail of the path. An id longer than 100 characters becomes ".."
                // followed by its last 98 characters, so the result is 100 characters long.
                if (id.Length > maxIdLength)
                {
                    id = ".." + id.Substring(id.Length - maxIdLength + 2);
                }

                // The tag always starts with "-".
                return "-" + id;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a Statistics object to gather server statistics and write them to file, and to a
        /// database plugin if one is configured.
        /// </summary>
        /// <param name="directory">The directory to write the stats to</param>
        /// <param name="logger">Logger to write progress to</param>
        /// <param name="statsType">The type of stats, used as the sub directory name</param>
        public Statistics(string directory, ILogger logger, string statsType)
        {
            this.logger = logger;
            CreateNewStatStore(directory, statsType);
            Init();
        }

        /// <summary>
        /// Constructs a Statistics object that will use the specified file store to read and write stats.
        /// </summary>
        /// <param name="store">The store to use</param>
        /// <param name="logger">Logger to write progress to</param>
        internal Statistics(FileStatsStore store, ILogger logger)
        {
            this.logger = logger;

            sources.Add(new StatsActions(store));

            Init();
        }

        /// <summary>
        /// Constructs a Statistics object that will use the specified sources to read and write stats.
        /// Can be used to read stats from multiple sources.
        /// </summary>
        /// <param name="sources">The sources to read from and write to</param>
        internal Statistics(List<StatsActions> sources)
        {
            this.logger = GeoStreamSettings.GeoStreamLog;
            this.sources = sources;
            Init();
        }

        /// <summary>
        /// Initializes common state.
        /// </summary>
        void Init()
        {
            recordNames = new List<string>();
            StatViews = new List<StatView>();
            DefaultPrimaryTags = new Set<PrimaryTag>();
            DefaultSecondaryTags = new Set<SecondaryTag>();
            Title = "Server Statistics";

            // Only the first instance becomes the shared Stats.Statistics and gets a dump timer.
            // Later instances are used only for reading and writing through their sources.
            if (Stats.Statistics == null)
            {
                Stats.Statistics = this;
                CreateDumperTimer();
            }
        }

        #endregion

        #region Setup

        /// <summary>
        /// Creates a timer that will periodically write stats to the sources.
        /// </summary>
        protected internal virtual void CreateDumperTimer()
        {
            lock (statLock)
            {
                // The slot is fixed before the first tick, so the first dump writes from the
                // current slot onward.
                currentStatIndex = GetCurrentStatIndex();
            }

            // Tick every DumpInterval, calling DumpStats.
            dumperTimer = new Timer(OnTimerTick, null, TimeSpan.Zero, DumpInterval);

            // Stops the timer when the AppDomain unloads, giving an in-flight dump a chance to
            // finish.
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(OnDomainUnload);
        }
        #endregion

        /// <summary>
        /// Gets the urls of the running servers from the first source that knows of any.
        /// </summary>
        internal List<string> GetRunningServerUrls()
        {
            foreach (StatsActions source in sources)
            {
                // First source with a non-empty list wins. Otherwise the result is empty.
                List<string> servers = source.GetRunningServerUrlsAction();
                if (servers != null && servers.Count > 0)
                    return servers;
            }
            return new List<string>();
        }

        #region Reading

        /// <summary>
        /// Gets a list of the stats to be passed to WriteStats
        /// </summary>
        internal List<StatsToBeWritten> BuildStatsToWrite(StatBlock[] buffer, int currentIndex, int lastIndex, DateTime date)
        {
            List<StatsToBeWritten> statsToBeWritten = new List<StatsToBeWritten>();

            // The blocks from lastIndex up to (not including) currentIndex are complete, modulo buffer.Length.
            // Blocks with an index above currentIndex belong to the previous day.

            DateTime datePart = date.Date;
            int bufferSize = buffer.Length;
            int key = lastIndex;

            // Stops at currentIndex. When lastIndex equals currentIndex, only the partial current
            // block below is written.
            while (key != currentIndex)
            {
                // The walk can wrap past midnight. Slots above currentIndex were filled before
                // midnight, so they are dated one day earlier.
                DateTime dateToUse = key > currentIndex ? datePart.AddDays(-1) : datePart;
                StatBlock temp = buffer[key];
                // End of the block is the start of the next slot minus one second. Slot 165 gives
                // 13:50 - 1s = 13:49:59. For slot 287 the offset is a full 24 hours, so the end is
                // 23:59:59 of dateToUse.
                DateTime endTime = dateToUse.Add(CalculateTimeForIndex(key + 1)).AddSeconds(-1);

                statsToBeWritten.Add(new StatsToBeWritten(temp.CopyStats(), endTime, true));

                // Increment the key
                key = (key + 1) % bufferSize;
            }

            // Also include the current, still partial, interval.
            statsToBeWritten.Add(new StatsToBeWritten(buffer[currentIndex].CopyStats(), date, false));
            return statsToBeWritten;
        }

        #endregion

        #region Registration
        /// <summary>
        /// Registers a Record to be stored to and retrieved from the database store
        /// </summary>
        /// <param name="name">Name of the record</param>
        public void RegisterStatisticRecord(string name)
        {
            lock (statLock)
            {
                // Duplicate names throw, and the list is left unchanged.
                if (recordNames.Contains(name))
                {
                    throw new Exception(string.Format("Statistic record {0} had already been registered", name));
                }

                recordNames.Add(name);

                foreach (StatsActions source in sources)
                {
                    // Every source receives the full list each time, not just the new name.
                    source.SetRecordStatsAction(recordNames);
                }

                CreateNewStatRecord(name);
            }
        }

        void CreateNewStatRecord(string statName)
        {
            int index = GetCurrentStatIndex();
            StatBlock block = stats[index];

            // Check that the stat block has been created, new stat blocks are created with the proper stats.
            if (block != null) 
            {
                block.AddStat(statName); 
            }
        }

        /// <summary>
        /// Creates a new StatView, and adds it to the list of StatViews to be returned from StatisticsReview.aspx
        /// </summary>
        /// <param name="headerName">Header displayed at the top of the table (should be equal to statRecord)</param>
        /// <param name="headerDescription">Description displayed at the top of the table</param>
        /// <param name="statRecord">Name of the stat to be displayed for the table</param>
        public void RegisterStatisticView(string headerName, string headerDescription, string statRecord, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
        {
            CheckForExistingViewHeader(headerName);

            statViews.Add(new StatView(headerName, headerDescription, statRecord, primaryTag, secondaryTags));
        }

        public void RegisterDataStatisticView(string headerName, string headerDescription, string statRecord, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
        {
            CheckForExistingViewHeader(headerName);

            statViews.Add(new StatView(headerName, headerDescription, statRecord, primaryTag, secondaryTags) { Units = StatView.Unit.Byte });
        }

        /// <summary>
        /// Creates a new StatView with units of Decimal, and adds it to the list of StatViews to be returned
        /// from StatisticsReview.aspx. The value displayed is sumStat / countStat
        /// </summary>
        /// <param name="headerName">Header displayed at the top of the table (should be equal to statRecord)</param>
        /// <param name="headerDescription">Description displayed at the top of the table</param>
        /// <param name="countStat">Name of the stat to be divided by for the table</param>
        public void RegisterDecimalStatisticView(string headerName, string headerDescription, string countStat, string sumStat, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
        {
            CheckForExistingViewHeader(headerName);

            // Create a function to calculate the mean
            Function<double, StatBlock> function = GetDivisionFunction(countStat, sumStat);
            List<string> statsInvolved = new List<string>() { countStat, sumStat };

            statViews.Add(new StatView(headerName, headerDescription, function, statsInvolved, primaryTag, secondaryTags) { Units = StatView.Unit.Decimal });
        }

        public void RegisterMeanSquareRootStatisticView(string headerName, string headerDescription, string countStat, string sumStat, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
        {
            CheckForExistingViewHeader(headerName);

            // Create a function to calculate the square root of the mean
            Function<double, StatBlock> function = GetMeanSquareRootFunction(countStat, sumStat);
            List<string> statsInvolved = new List<string>() { countStat, sumStat };

            statViews.Add(new StatView(headerName, headerDescription, function, statsInvolved, primaryTag, secondaryTags) { Units = StatView.Unit.Decimal });
        }

        /// <summary>
        /// Creates a new StatView with units of seconds and displayed as hh:mm:ss, and adds it to the list of
        /// StatViews to be returned from StatisticsReview.aspx. The value displayed is mean of sumStat, countStat
        /// </summary>
        /// <param name="headerName">Header displayed at the top of the table (should be equal to statRecord)</param>
        /// <param name="headerDescription">Description displayed at the top of the table</param>
        /// <param name="countStat">Name of the count stat to be used in calculating the mean</param>
        /// <param name="sumStat">Name of the sum stat to be used in calculating the mean</param>
        public void RegisterMeanStatisticView(string headerName, string headerDescription, string countStat, string sumStat, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
        {
            CheckForExistingViewHeader(headerName);

            Function<double, StatBlock> function = GetDivisionFunction(countStat, sumStat);
            List<string> statsInvolved = new List<string>() { countStat, sumStat };

            statViews.Add(new StatView(headerName, headerDescription, function, statsInvolved, primaryTag, secondaryTags));
        }

        /// <summary>
        /// Gets the StatView with the given header name, or null if there is none.
        /// </summary>
        /// <param name="headerName">Header name of the view</param>
        /// <returns>The matching StatView</returns>
        public StatView GetView(string headerName)
        {
            return StatViews.Find(view => view.HeaderName == headerName);
        }

        /// <summary>
        /// Searches through all the StatViews created previously to verify that headerName is unique
        /// </summary>
        /// <param name="headerName">Header name to verify uniqueness</param>
        void CheckForExistingViewHeader(string headerName)
        {
            StatView statView = GetView(headerName);

            // Header names must be unique across all view kinds. A duplicate throws before
            // anything is added.
            if (statView != null)
            {
                throw new Exception(string.Format("Statistic view {0} had already been registered", headerName));
            }
        }

        #endregion

        #region Stat Calculation Functions
        /// <summary>
        /// Returns a Function that calculates the division of two StatBlock properties, passed in as strings.
        /// The function has signature double GetValue(StatBlock stat).
        /// </summary>
        /// <param name="countStat">Denominator</param>
        /// <param name="sumStat">Numerator</param>
        /// <returns>The function to calcuate the division</returns>
        static Function<double, StatBlock> GetDivisionFunction(string countStat, string sumStat)
        {
            return delegate(StatBlock stat)
            {
                double bottom = stat.GetStatValue(countStat);

                // A zero count gives 0 instead of dividing by zero.
                if (bottom != 0)
                {
                    return stat.GetStatValue(sumStat) / bottom;
                }

                return 0;
            };
        }

        static Function<double, StatBlock> GetMeanSquareRootFunction(string countStat, string sumStat)
        {
            return delegate(StatBlock stat)
            {
                double bottom = stat.GetStatValue(countStat);
                // A zero count gives 0, so the square root is 0.
                double value = bottom == 0 ? 0 : stat.GetStatValue(sumStat) / bottom;

                return Math.Sqrt(value);
            };
        }
        #endregion

        #region Updating
        /// <summary>
        /// Locks the statBlock object, and performs the action.
        /// </summary>
        /// <param name="updateAction">Action to be performed on the current StatBlock</param>
        public void UpdateCurrentStatBlock(Action<StatBlock> updateAction)
        {
            lock (statLock)
            {
                // The action runs under statLock, so it must not block for long. It must also not
                // wait on a thread that needs the lock.
                updateAction(GetCurrentStatBlock());
            }
        }

        /// <summary>
        /// Gets the current StatBlock for the time period that includes the current time. If there is no
        /// StatBlock for the current time period, then a new StatBlock is created with all records that
        /// have been previously registered.
        /// </summary>
        /// <returns>The current StatBlock</returns>
        public StatBlock GetCurrentStatBlock()
        {
            lock (statLock)
            {
                int index = GetCurrentStatIndex();
                StatBlock block = stats[index];

                // Slots are created lazily on first use, with all registered records.
                if (block == null)
                {
                    stats[index] = block = GetNewStatBlock();
                }

                return block;
            }
        }
        #endregion

        #region File IO

        #region Server Stats
        /// <summary>
        /// Gets the servers which have written stats between the two provided dates
        /// </summary>
        /// <param name="start">Start date, inclusive</param>
        /// <param name="end">End date, inclusive</param>
        /// <returns>List of servers which have written stats</returns>
        public Dictionary<string, string> GetServers(DateTime start, DateTime end)
        {
            // Add non-inclusive part of end date for easier usage of the function
            end = end.AddDays(1).AddTicks(-1);

            // Cannot read data from the future
            end = end >= CurrentTime ? CurrentTime : end;


            foreach (StatsActions source in sources)
            {
                try
                {
                    Dictionary<string, string> serverIds = source.GetServersAction(start, end, CurrentTime);
                    // Takes the first source that reports any servers. Sources that throw are
                    // logged and skipped.
                    if (serverIds != null && serverIds.Count > 0)
                    {
                        return serverIds;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogException(ex, "Exception fetching servers from {0}", source.ServerName);
                }
            }
            // Empty when no source reports a server.
            return new Dictionary<string, string>();
        }
        #endregion


        #region Read Stats

        /// <summary>
        /// Fills in StatBlocks between the specified times, by reading in the StatBlocks stored in the sources.
        /// Also includes the StatBlocks held in memory if the end time is after the time period of the
        /// stored StatBlocks.
        /// </summary>
        /// <param name="stats">Desired StatViews</param>
        /// <param name="start">Start of the interval</param>
        /// <param name="end">End of the interval</param>
        public List<StatBlock> GetStats(List<StatView> stats, DateTime start, DateTime end, int intervalSize, string server)
        {
            // Cannot read data from the future
            DateTime now = CurrentTime;

            // Add non-inclusive part of end date for easier usage of the function
            end = end.AddDays(1).AddTicks(-1);

            end = end >= now ? now : end;
            List<Pair<int, int>> missingEntries = new List<Pair<int, int>>();
            List<StatBlock> stackStats = new List<StatBlock>();

            foreach (StatsActions source in sources)
            {
                try
                {
                    // The first source that returns any blocks defines the list and its length.
                    // Later sources only patch gaps inside it.
                    if (stackStats.Count == 0)
                    {
                        stackStats = source.GetStatsAction(stats, start, end, now, intervalSize, server);
                        missingEntries = GetMissedEntriesFromStatBlocks(stackStats, intervalSize, end);
                    }
                    else
                    {
                        // The remaining gaps replace missingEntries, so each later source is asked
                        // only for what is still missing.
                        FillInStatsFromFile(source, stackStats, missingEntries, stats, intervalSize, now, server, out missingEntries);
                    }

                    // Stops as soon as no gaps remain, so later sources are not queried.
                    if (missingEntries.Count == 0)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogException(ex, "Exception fetching stats from {0}", source.ServerName);
                }
            }

            // Only an empty result from every source is an error. Partially filled results are
            // returned as they are.
            if (stackStats.Count == 0)
            {
                throw new Exception("Could not read stats from any source.");
            }

            // In-memory blocks are added only when the range reaches the present, and only for the
            // aggregate or this server. Other servers' memory is not held here.
            if (IncludeUnCollatedStats(now, end, server))
            {
                FillInUnCollatedStats(end, intervalSize, stackStats);
            }
            return stackStats;
        }

        bool IncludeUnCollatedStats(DateTime now, DateTime end, string server)
        {
            bool aggregateStatsInRangeForDetail = (now >= end);
            bool shouldIncludeAllStats = (IsAllServers(server) || IsThisServer(server));
            return aggregateStatsInRangeForDetail && shouldIncludeAllStats;
        }

        internal static bool IsAllServers(string server)
        {
            // A null or empty name also means all servers.
            return string.IsNullOrEmpty(server) || AllServersAggregated.Equals(server, StringComparison.InvariantCultureIgnoreCase);
        }

        internal static bool IsThisServer(string server)
        {
            return ThisServer.Equals(server, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Fills in the stats that are within the missing entries.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="stackStats"></param>
        /// <param name="missingEntries"></param>
        /// <param name="stats"></param>
        /// <param name="intervalSize"></param>
        /// <param name="now"></param>
        /// <param name="missingEntriesAfterFilling"></param>
        void FillInStatsFromFile(
            StatsActions source,
            List<StatBlock> stackStats,
            List<Pair<int, int>> missingEntries,
            List<StatView> stats,
            int intervalSize,
            DateTime now,
            string server,
            out List<Pair<int, int>> missingEntriesAfterFilling)
        {
            List<Pair<int, int>> missingEntriesNew = new List<Pair<int, int>>();

            // Go through the missing entries and fill them in, while keeping track of the stats we write sucessfully.
            foreach (Pair<int, int> entries in missingEntries)
            {
                // Find the last time we read in the missing entries
                DateTime fillEndExclusive = stackStats[entries.second].Time.AddMinutes(intervalSize);
                // Read the missing entries that we failed to read in from the previous source
                List<StatBlock> newStats = source.GetStatsAction(
                            stats,
                            stackStats[entries.first].Time,
                            fillEndExclusive,
                            now, intervalSize, server);

                List<Pair<int, int>> missingEntriesInNewStats = GetMissedEntriesFromStatBlocks(newStats, intervalSize, fillEndExclusive);

                // Copy the new entries into our stat list
                for (int i = 0; i < newStats.Count; ++i)
                {
                    // The blocks returned are assumed to line up with the gap starting at
                    // entries.first. Each one overwrites the block at the same offset.
                    stackStats[entries.first + i] = newStats[i];
                }

                // Read out the areas we didn't read correctly from this source
                missingEntriesNew.AddRange(missingEntriesInNewStats.ConvertAll(missing => new Pair<int, int>(missing.first + entries.first, missing.second + entries.first)));
            }

            missingEntriesAfterFilling = missingEntriesNew;
        }

        /// <summary>
        /// Finds the ranges of StatBlocks that hold fewer entries than expected.
        /// </summary>
        static List<Pair<int, int>> GetMissedEntriesFromStatBlocks(List<StatBlock> stats, int intervalSize, DateTime end)
        {
            List<Pair<int, int>> missing = new List<Pair<int, int>>();

            // There were no entries to read so don't attempt to check what was read
            if (stats.Count == 0)
            {
                return missing;
            }

            bool currentlyInvalid = false;
            int pairStart = 0;
            // Number of dumps one interval should have received. With a 30 second DumpInterval, 5
            // minutes gives 10 and 120 minutes gives 240.
            int expectedMinimumSaveCount = (int)(intervalSize / DumpInterval.TotalMinutes);
            // A block counts as complete if it saw at least 95% of the expected dumps. For 5
            // minutes that is (int)(0.95 * 10) = 9, and for 120 minutes it is 228.
            int minimumEntryCount = (int)(MinSuccessRateTolerance * expectedMinimumSaveCount);

            // Go through all but the last stat, and make sure they're valid.
            for (int i = 0; i < stats.Count - 1; ++i)
            {
                if (stats[i].EntryCount < minimumEntryCount)
                {
                    if (!currentlyInvalid)
                    {
                        currentlyInvalid = true;
                        pairStart = i;
                    }
                }
                else if (currentlyInvalid)
                {
                    missing.Add(new Pair<int, int>(pairStart, i - 1));
                    currentlyInvalid = false;
                }
            }

            // The last block may still be filling, so its threshold is scaled by the minutes
            // elapsed since it started. With a 5 minute interval and 2.5 minutes elapsed, it needs
            // (9 * 2.5) / 5 = 4 entries, truncated from 4.5. A block whose start is after end gets
            // 0 minutes and so never counts as missing.
            double minutes = Math.Max(0, (end - stats[stats.Count - 1].Time).TotalMinutes);
            int expectedLastEntries = (int)((minimumEntryCount * minutes) / intervalSize);
            bool lastEntryIncomplete = stats[stats.Count - 1].EntryCount < expectedLastEntries;

            if (currentlyInvalid || lastEntryIncomplete)
            {
                // Closes any open run. The run ends at the last block if that block is short.
                // Otherwise it ends at the block before it, because the last block was excluded
                // from the loop above. A short last block after valid blocks becomes a run of
                // length one.
                missing.Add(new Pair<int, int>(currentlyInvalid ? pairStart : stats.Count - 1, lastEntryIncomplete ? stats.Count - 1 : stats.Count - 2));
            }

            return missing;
        }

        /// <summary>
        /// Adds the stats held in memory to the stats read from the sources.
        /// </summary>
        /// <param name="end"></param>
        /// <param name="intervalSize"></param>
        /// <param name="stackStats"></param>
        void FillInUnCollatedStats(DateTime end, int intervalSize, List<StatBlock> stackStats)
        {
            // Add empty StatBlocks for the intervals after the last one read
            FillInStatsFromCurrentPartialCollation(end, intervalSize, stackStats);

            // Fill in StatBlocks from the data saved in memory
            int index = ToStatIndex(end);

            lock (statLock)
            {
                bool notYetReachedCurrentIndex = index < currentStatIndex;
                
                // Walks the result blocks newest first. It adds every memory slot that falls in
                // each block's time span, moving the slot index backwards through the ring.
                for (int i = stackStats.Count - 1; i >= 0; --i)
                {
                    int tempIndex = ToStatIndex(stackStats[i].Time);
                    for (int j = index; j >= tempIndex; --j)
                    {
                        // Once the walk has wrapped below slot 0 and comes back down to
                        // currentStatIndex, the remaining slots hold an older day. The merge stops
                        // there.
                        if (j < currentStatIndex && !notYetReachedCurrentIndex)
                        {
                            return;
                        }
                        if (stats[j] != null)
                        {
                            // Copies the memory block before adding, so the stored slot is not
                            // changed by the merge.
                            stackStats[i] += new StatBlock(stats[j]);
                        }
                    }
                    // Slot 0 wraps to slot 287. After that, slots from the earlier part of the day
                    // are considered.
                    if (tempIndex == 0)
                    {
                        index = stats.Length - 1;
                        notYetReachedCurrentIndex = false;
                    }
                    else
                    {
                        index = tempIndex - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Adds empty StatBlocks from the last StatBlock up to the end time.
        /// </summary>
        /// <param name="end"></param>
        /// <param name="intervalSize"></param>
        /// <param name="stackStats"></param>
        void FillInStatsFromCurrentPartialCollation(DateTime end, int intervalSize, List<StatBlock> stackStats)
        {
            // Appends empty blocks one interval apart after the last block read, up to end. The
            // memory merge then has somewhere to put recent data that no source has yet.
            for (DateTime temp = stackStats[stackStats.Count - 1].Time.AddMinutes(intervalSize);
                 temp < end;
                 temp = temp.AddMinutes(intervalSize))
            {
                stackStats.Add(GetNewStatBlock(temp));
            }
        }
        #endregion

        #region Helper Methods
        private StatBlock GetNewStatBlock(DateTime time)
        {
            StatBlock newStat = GetNewStatBlock();
            newStat.Time = time;
            return newStat;
        }

        private StatBlock GetNewStatBlock()
        {
            return new StatBlock(recordNames);
        }
        #endregion

        #endregion

        #region Calculated Properties
        /// <summary>
        /// Gets the index into the StatBlock array for the current time.
        /// </summary>
        /// <returns>The index of the array</returns>
        protected int GetCurrentStatIndex()
        {
            return ToStatIndex(CurrentTime);
        }

        internal static int ToStatIndex(DateTime time)
        {
            // Maps a time of day to its slot, ignoring the date. For example, 13:47 gives 13 * 60
            // / 5 + 47 / 5 = 156 + 9 = 165. The result is always in 0..287.
            return (time.Hour * 60 / IntervalSizeMinutes) + (time.Minute / IntervalSizeMinutes);
        }

        TimeSpan CalculateTimeForIndex(int index)
        {
            return TimeSpan.FromMinutes(index * IntervalSizeMinutes);
        }
        #endregion

        #region File Writing
        /// <summary>
        /// Dumps the stored stats to the sources.
        /// </summary>
        protected void DumpStats()
        {
            // Don't do re-entrant writes
            if (Interlocked.Exchange(ref dumping, 1) != 0)
            {
                return;
            }

            DateTime time;
            StatBlock[] snapshot;
            int current;
            int lastIndex;

            lock (statLock)
            {
                time = CurrentTime;
                // Taken under the lock so updates cannot land between copying and resetting. Empty
                // slots become fresh blocks, so sources always receive all 288 entries.
                snapshot = ArrayUtils.ConvertAll(stats,
                    block => block != null ? new StatBlock(block) : GetNewStatBlock());
                // After each dump the in-memory array starts empty. Updates after this point go
                // into new blocks.
                stats = new StatBlock[MinutesPerDay / IntervalSizeMinutes];


                // Remembers the slot from the previous dump as lastIndex. Sources write everything from
                // lastIndex up to current.
                current = ToStatIndex(time);
                lastIndex = currentStatIndex;
                currentStatIndex = current;

            }

            // Raised only when the time moved into a new slot since the last dump. It passes the
            // snapshot of the block that just finished.
            if (current != lastIndex)
            {
                BlockRotated(snapshot[lastIndex]);
            }
            
            // Each source is written independently. A failure is logged and does not stop the
            // other sources.
            foreach (StatsActions source in sources)
            {
                try
                {
                    source.WriteStatsAction(snapshot, current, lastIndex, time);
                }
                catch(Exception ex)
                {
                    logger.LogException(ex, "Exception writing stats to {0}", source.ServerName);
                }
            }

            // Dumping is finished
            Interlocked.Exchange(ref dumping, 0);
        }
        #endregion

        #region Cleanup
        internal static void DisposeTimer(ref Timer dumperTimer, ref int dumping)
        {
            Timer timer = dumperTimer;

            // Atomic replacement for thread safety, only one thread can do this
            if (timer != null && Interlocked.CompareExchange(ref dumperTimer, null, timer) == timer)
            {
                // Waits at most 20 seconds, polling every 100 ms, for a running dump to finish
                // before disposing. After the timeout the timer is disposed anyway.
                DateTime timeToWaitUntil = DateTime.UtcNow.AddSeconds(20);

                // Wait till we're not writing out anything, or until we timeout
                while (dumping != 0 && DateTime.UtcNow < timeToWaitUntil)
                {
                    Thread.Sleep(100);
                }
                timer.Dispose();
            }
        }

        internal virtual DateTime CurrentTime
        {
            get { return DateTime.UtcNow; }
            // The time can only be overridden in a subclass. Setting it here always throws.
            set { throw new NotSupportedException(); }
        }
        #endregion

        #region Tagging
        /// <summary>
        /// Finishes collating the tags. The collated tags can then be used on the client to
        /// dynamically change what stats are displayed on the Statistics Review site.
        /// </summary>
        /// <remarks>
        /// This method should only be called after all stat views are registered, so that the tags are complete.
        /// </remarks>
        public void CollateTags()
        {
            Set<PrimaryTag> allPrimaryTags = new Set<PrimaryTag>();
            Set<SecondaryTag> allSecondaryTags = new Set<SecondaryTag>();
            Dictionary<SecondaryTag, Set<PrimaryTag>> SecondaryToPrimaryTags = new Dictionary<SecondaryTag, Set<PrimaryTag>>();

            // Collate all the tags into three data structures
            foreach (StatView view in statViews)
            {
                PrimaryTag primaryTag = view.PrimaryTag;
                List<SecondaryTag> secondaryTags = view.SecondaryTags;

                allPrimaryTags.Add(primaryTag);
                allSecondaryTags.AddRange(secondaryTags);

                // For each Secondary tag, add the primary tag from this stat to the list of corresponding
                // primary tags for that secondary tag
                foreach (SecondaryTag secondaryTag in secondaryTags)
                {
                    // Groups primary tags under each secondary tag they share a view with. Set
                    // removes repeated pairs.
                    if (SecondaryToPrimaryTags.ContainsKey(secondaryTag))
                    {
                        SecondaryToPrimaryTags[secondaryTag].Add(primaryTag);
                    }
                    else
                    {
                        SecondaryToPrimaryTags[secondaryTag] = new Set<PrimaryTag>() { primaryTag };
                    }
                }
            }

            FinishCollatingTags(allPrimaryTags, allSecondaryTags, SecondaryToPrimaryTags);
        }

        /// <summary>
        /// Sorts and saves the tags into Statistics properties.
        /// </summary>
        void FinishCollatingTags(Set<PrimaryTag> allPrimaryTags, Set<SecondaryTag> allSecondaryTags, Dictionary<SecondaryTag, Set<PrimaryTag>> SecondaryToPrimaryTags)
        {
            AllPrimaryTags = new List<PrimaryTag>();
            AllSecondaryTags = new List<SecondaryTag>();
            this.SecondaryToPrimaryTags = new Dictionary<SecondaryTag, Set<PrimaryTag>>();

            // All primary/secondary tags should be sorted alphabetically. This is important on the client
            // side to display tags consistently.
            AllPrimaryTags.AddRange(allPrimaryTags);
            AllSecondaryTags.AddRange(allSecondaryTags);
            // Sorted so that clients show the tags in a stable order.
            AllPrimaryTags.Sort();
            AllSecondaryTags.Sort();

            // Store the primary tags that belong to each secondary tag.
            this.SecondaryToPrimaryTags = SecondaryToPrimaryTags;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Timer callback for dumping stats.
        /// </summary>
        private void OnTimerTick(object o)
        {
            DumpStats();
        }

        private void OnDomainUnload(object sender, EventArgs e)
        {
            DisposeTimer(ref dumperTimer, ref dumping);
        }

        void CreateNewStatStore(string directory, string statsType)
        {
            // The plugin, if any, is added before the file store, so it comes first in sources and
            // is read first.
            LoadStatsStorePlugin(statsType);
            AddFileStatsStore(directory, statsType);
        }

        void LoadStatsStorePlugin(string statsType)
        {
            string key = ConfigurationManager.AppSettings[statsPluginKey];

            // Without the setting, only the file store is used.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            logger.Info("DatabaseStatsStoragePlugin key found: {0}", key);

            // The plugin assembly is named by the setting and loaded from the bin directory.
            string file = string.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, key);
            object[] args = new object[] { statsType, DumpInterval, ServerDirectoryTag, logger };

            GeoStreamSettings.TryLoadPlugin<IStatsStore>(file, logger, UpdateFromPlugin, args);
        }

        void AddFileStatsStore(string directory, string statsType)
        {
            FileStatsStore store = new FileStatsStore(logger, directory, statsType);
            sources.Add(new StatsActions(store));
        }

        void UpdateFromPlugin(IStatsStore store)
        {
            AddPluginStatsStore(store);
        }

        void AddPluginStatsStore(IStatsStore store)
        {
            sources.Add(new StatsActions
                {
                    CacheExpiry = store.GetMinIntervalSize(),
                    CacheMaxAge = store.GetMaxIntervalSize(),
                    ServerName = store.Name,
                    GetStatsAction = (views, startTime, endTime, updateTime, interval, server) => store.GetStats(views, startTime, endTime, interval, server),
                    WriteStatsAction = (buffer, currentIndex, lastIndex, date) => store.WriteStats(BuildStatsToWrite(buffer, currentIndex, lastIndex, date)),
                    GetServersAction = (start, end, now) => 
                        {
                            List<string> serverIds = store.GetServerIds(start, end);
                            Dictionary<string, string> result = new Dictionary<string, string>();

                            // The plugin knows only ids, so each id is used as both key and
                            // display value.
                            foreach (var id in serverIds)
                            {
                                result[id] = id;
                            }
                            return result;
                        },
                    GetRunningServerUrlsAction = store.GetRunningServerUrls,
                    SetRecordStatsAction = store.SetRecordStats
                });
        }

        #endregion
    }
}
