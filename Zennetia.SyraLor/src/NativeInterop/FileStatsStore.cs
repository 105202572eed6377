/*
 * Persists per-server statistics in 5-minute slots and serves them back for date ranges. SaveStats
 * writes each incoming slot into a two-hour block record of "index,json" lines, archives the
 * previous block when the block changes, and collates the finished day into one day record through
 * CollateDay, which fills gaps with empty slots and removes the two-hour records it merged.
 * GetStatsForRange reads recent days from two-hour records and older days from day records,
 * collating on demand, then groups slots into fetch-sized StatBlocks and trims the edge days. Both
 * SaveStats and GetStatsForRange take _statBlockLock before CollateDay takes _totalCollationLock,
 * so new code should keep that lock order.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Diagnostics;
using System.Configuration;
using System.IO;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor;
using System.Text;

namespace NativeInterop
{
	/// <summary>
	/// A data source for the Geostream statistics' module
	/// </summary>
	class FileStatsStore
	{
		/// <summary>
		/// Application setting names read by GetDataStore; both values must be non-empty before the
		/// plugin store is attempted.
		/// </summary>
		private const string PluginKey = "StatisticsDataSourcePlugin";
		private const string PluginStorageKey = "StatisticsDataSourcePluginStorageKey";
		private readonly ILogger _logger;
		/// <summary>
		/// Key of the two-hour block most recently written by SaveStats; null until the first save,
		/// and compared with each new block's key to detect a block change.
		/// </summary>
		private StatisticsCacheKey _statBlock;
		private const Statistics.Collation c_SCOLLATION = Statistics.Collation.TwoHourCollation;
		internal StatisticsStoreBase backend;
		/// <summary>
		/// Guards the save path and range reads, so within this instance a read never sees a block
		/// while SaveMinuteBlock is rewriting it.
		/// </summary>
		private readonly object _statBlockLock = new object();
		/// <summary>
		/// Serialises CollateDay, which can also be reached from the distributed store through the
		/// delegate handed over in GetDataStore.
		/// </summary>
		private readonly object _totalCollationLock = new object();
		/// <summary>
		/// Day that gets collated once a save arrives dated on a later day; starts at the UTC date
		/// at construction.
		/// </summary>
		private DateTime _currentDate = DateTime.UtcNow.Date;
		/// <summary>
		/// Last slot index passed to SaveStats; -1 makes the first save call CacheFromInner.
		/// </summary>
		private int _currentIndex = -1;
		/// <summary>
		/// Field names used to build empty placeholder StatBlocks for gaps, padding and unparsable
		/// lines; SetStatNames keeps the list it is given by reference.
		/// </summary>
		private List<string> _knownFields = new List<string>();

		/// <summary>
		/// The default local constructor for the Data Source
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="dataFilePrefix"></param>
		/// <param name="pluginName"></param>
		public FileStatsStore(ILogger logger, string dataFilePrefix, string pluginName)
		{
			_logger = logger;
			// GetDataStore reads _logger, so the logger must be assigned first.
			backend = GetDataStore(dataFilePrefix, pluginName);
		}

		/// <summary>
		/// Constructs a data source from a func.
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="dataStore"></param>
		internal FileStatsStore(ILogger logger, Func<FileStatsStore, StatisticsStoreBase> dataStore)
		{
			_logger = logger;
			// The factory receives this instance, so it can bind members such as CollateDay;
			// backend is still null while it runs.
			backend = dataStore(this);
		}

		/// <summary>
		/// Constructs a data source from a preformed data store.
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="store"></param>
		internal FileStatsStore(ILogger logger, StatisticsStoreBase store)
		{
			_logger = logger;
			backend = store;
		}

		/// <summary>
		/// Injects the data store with a new field list.
		/// </summary>
		/// <param name="knownFields"></param>
		internal void SetStatNames(List<string> knownFields)
		{
			_knownFields = knownFields;
		}

		/// <summary>
		/// The local name of this datastore
		/// </summary>
		public String Name
		{
			get
			{
				return "File Stats Store";
			}
		}

		/// <summary>
		/// The default Data Source is set to cache for 24 hours (1 day).
		/// </summary>
		/// <returns></returns>
		public TimeSpan GetStoreLifetime()
		{
			return TimeSpan.FromMinutes(1440);
		}

		/// <summary>
		/// The default Data Source is set to update its cache every 5 minutes
		/// </summary>
		/// <returns></returns>
		public TimeSpan GetRefreshInterval()
		{
			return TimeSpan.FromMinutes(5);
		}

		private StatisticsStoreBase GetDataStore(String dataFilePrefix, String pluginName)
		{
			// The local store is the result whenever no plugin is configured or onLoaded is not
			// invoked.
			StatisticsStoreBase local = new LocalStatsStore(dataFilePrefix, _logger, pluginName);

			if (GeoStreamSettings.SkipStatisticsDataSourcePluginCheck)
			{
				return local; // Enables us to test using different plugins by setting this in the config true.
			}

			var pluginAssembly = ConfigurationManager.AppSettings[PluginKey];
			var storageKey = ConfigurationManager.AppSettings[PluginStorageKey];

			if (!String.IsNullOrEmpty(pluginAssembly) && !String.IsNullOrEmpty(storageKey))
			{
				_logger.Info("StatisticsDataSourcePlugin key found: {0}", pluginAssembly);

				// With a plugin setting of "X" the path is the bin directory followed by "/X.dll";
				// the plugin receives the logger and the storage key.
				var pluginPath = string.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, pluginAssembly);
				var pluginArgs = new object[] { _logger, storageKey };
				// The callback reassigns the captured local, and local is returned after
				// TryLoadPlugin, so the DistributedStatistics wrapper is returned only if the
				// callback has run before TryLoadPlugin returns. CollateDay is passed in as its
				// day-collation delegate.
				Action<IDataStore<string>> onLoaded = (pluginStore) =>
				{
					local = new DistributedStatistics(_logger, pluginName, local, pluginStore, new BinaryOperation<string, DateTime, string>(CollateDay));
				};

				GeoStreamSettings.TryLoadPlugin(pluginPath, _logger, onLoaded, pluginArgs);
			}
			else
			{
				_logger.Info(
					"No {0} or {1} key set in web.config, local statistics data source initialized instead.", PluginKey,
					PluginStorageKey);
			}

			return local;
		}

		/// <summary>
		/// Appends the statistics received from a client to the stat store.
		///
		/// When the two-hour block changes, the previous block is archived.
		/// When the day rolls over, the previous day is collated.
		/// </summary>
		/// <param name="statList"></param>
		/// <param name="index"></param>
		/// <param name="dateTime"></param>
		public void SaveStats(StatBlock[] statList, int index, DateTime dateTime)
		{
			// Both the key and the slot come from dateTime; localIndex is the first slot of its
			// two-hour block, rounded down by GetBlockIndexForTime.
			var statBlock = StatsRequestHelper.CreateStatsRequest(dateTime, Statistics.Collation.TwoHourCollation);
			var localIndex = GetBlockIndexForTime(dateTime, Statistics.Collation.TwoHourCollation);
			lock (_statBlockLock)
			{
				// A changed key means the previous block is finished and is rewritten through its
				// last slot first. statList is indexed by absolute slot number, so it must hold
				// entries up to index and, on a block change, for the whole previous block.
				if (_statBlock != null && !_statBlock.IsSameKey(statBlock))
					AddArchiveData(dateTime, statList);

				// Slots from the start of the current block up to index are written;
				// SaveMasterRecords then updates the remembered key and index and may collate the
				// previous day.
				SaveMinuteBlock(statBlock, statList, localIndex, index);
				SaveMasterRecords(statBlock, dateTime.Date, index);
			}
		}

		private void AddArchiveData(DateTime date, StatBlock[] statList)
		{
			// Going back 120 minutes lands in the previous two-hour block; at 00:30 that is 22:30,
			// so the archived block belongs to the day before.
			var archiveTime = TimeSpan.FromMinutes(120);
			var adjustedDate = date.Subtract(archiveTime);

			var archiveBlock = StatsRequestHelper.CreateStatsRequest(adjustedDate, Statistics.Collation.TwoHourCollation);
			var archiveBlockIndex = GetBlockIndexForTime(adjustedDate, Statistics.Collation.TwoHourCollation);

			// 24 five-minute slots make one two-hour block, so slots archiveBlockIndex through
			// archiveBlockIndex + 23 are written.
			var slotsPerBlock = 24;
			var lastArchiveBlockIndex = archiveBlockIndex + slotsPerBlock - 1;

			SaveMinuteBlock(archiveBlock, statList, archiveBlockIndex, lastArchiveBlockIndex);
			// _statBlock still holds the previous block's key here; SaveMasterRecords replaces it
			// afterwards.
			backend.CacheFromInner(_statBlock);
		}

		private void SaveMinuteBlock(StatisticsCacheKey block, StatBlock[] statList, int firstIndex, int lastIndex)
		{
			// Missing content is treated as an empty record.
			var lines = StatBlockFileLines(block) ?? string.Empty;
			var lastIndexExisting = GetLastIndexFromFileContents(lines);

			var startIndex = firstIndex;
			// When a last line exists, its slot, not firstIndex, decides where writing resumes:
			// that stored slot is merged with the incoming entry for the same slot using
			// StatBlock's + operator and rewritten, then writing continues from the next slot.
			// Example: stored slots 24 and 25 with lastIndex 27 give slot 25 merged, then 26 and
			// 27 appended. If the stored slot is already at lastIndex, only the merge is written.
			if (lastIndexExisting >= 0)
			{
				var existingFileContents = lines.Substring(lastIndexExisting);
				lines = lines.Substring(0, lastIndexExisting);
				startIndex = ParseIndexFromJSON(existingFileContents);

				lines += GetFileContentsForIndex(startIndex, DeserializeFromString(existingFileContents) + statList[startIndex]) + "\r\n";
				startIndex++;
			}
			for (var i = startIndex; i <= lastIndex; i++)
			{
				lines += GetFileContentsForIndex(i, statList[i]) + "\r\n";
			}

			// The rebuilt text replaces the block's whole stored content.
			backend.StoreInner(block, lines);
		}

		/// <summary>
		/// Caches the block whenever the index changes and collates the
		/// previous day once the day has rolled over.
		/// </summary>
		/// <param name="blockStorageBlock"></param>
		/// <param name="date"></param>
		/// <param name="index"></param>
		private void SaveMasterRecords(StatisticsCacheKey blockStorageBlock, DateTime date, int index)
		{
			// Only a change of slot index promotes the block with CacheFromInner; repeated saves
			// for one index just overwrite the stored text.
			if (_currentIndex != index)
			{
				backend.CacheFromInner(blockStorageBlock);
			}

			_statBlock = blockStorageBlock;
			_currentIndex = index;

			// Only _currentDate is collated here, so when saves skip several days the days in
			// between are left for GetStatsForRange to collate on demand.
			if (date > _currentDate)
			{
				CollateDay(_currentDate, null);
				_currentDate = date;
			}
		}

		public string CollateDay(DateTime dateTime, string requestedServer)
		{
			// Get all stats for the specified day - rebuild records if
			// necessary.
			String result = string.Empty;
			// The result is the day record text for requestedServer, either built now from its
			// two-hour records or read back when already collated.
			StatisticsCacheKey statBlock = StatsRequestHelper.CreateStatsRequest(dateTime, Statistics.Collation.DayCollation, requestedServer);
			lock (_totalCollationLock)
			{
				List<StatisticsCacheKey> collated = new List<StatisticsCacheKey>();
				if (!IsCollatedData(dateTime, requestedServer))
				{
					var day = dateTime.Date;
					var end = dateTime.Date.AddDays(1).AddTicks(-1);

					// The two-hour keys cover midnight to the last tick of the day.
					var twoHourBlocks = StatsRequestHelper.BuildStatsRange(day, end, Statistics.Collation.TwoHourCollation, requestedServer);

					StringBuilder data = new StringBuilder();
					int lastIndex = -1;

					foreach (StatisticsCacheKey twoHourBlock in twoHourBlocks)
					{
						// Only stored two-hour content is read (aggregated content for the
						// "Aggregated" server); each key that has content is removed once the day
						// record is stored.
						string blockLines = StatBlockFileLines(twoHourBlock, true);
						if (blockLines != null)
						{
							collated.Add(twoHourBlock);
						}

						int index, lastIndexInLines;
						string linesToAdd;
						if (GetLinesToCombine(blockLines, dateTime, out linesToAdd, out index, out lastIndexInLines))
						{
							// lastIndex starts at -1, so a first block starting at slot 12 gets
							// spacers for slots 0 to 11; slots after the day's last block are not
							// filled.
							if (lastIndex + 1 < index)
							{
								AddSpacerToFile(data, lastIndex + 1, index - 1, dateTime);
							}

							data.Append(linesToAdd);
							lastIndex = lastIndexInLines;
						}
					}
					result = data.ToString();

				}

				// Checked again so a day seen as collated by either check is read back instead of
				// overwritten. An empty result still counts as not collated by IsCollatedData, so
				// a later call tries again.
				if (!IsCollatedData(dateTime, requestedServer))
				{
					backend.StoreContent(statBlock, result);
					// Removal follows StoreContent, so the two-hour records are dropped only after
					// the merged day text has been written.
					backend.RemoveRange(collated);
				}
				else
				{
					result = backend.GetContent(statBlock);
				}
			}

			return result;
		}

		private bool GetLinesToCombine(string lines, DateTime dateTime, out string linesBuilt, out int blockIndex, out int blockLastIndex)
		{
			// The outputs stay at -1 and empty when nothing usable is found, and the method
			// returns false.
			blockIndex = -1;
			blockLastIndex = -1;
			linesBuilt = string.Empty;
			var result = new StringBuilder();

			if (string.IsNullOrEmpty(lines))
			{
				return false;
			}

			// Both CRLF and LF endings are accepted and blank lines dropped; output lines use
			// AppendLine, so they end in Environment.NewLine.
			var blocks = lines.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

			foreach (var block in blocks)
			{
				try
				{
					int index;
					// Parsing only validates the line and yields its slot index; the original text
					// is appended unchanged.
					DeserializeFromString(block, out index);

					if (blockIndex == -1)
						blockIndex = index;

					// Consecutive lines with a gap get spacer lines: indices 3, 4 and 7 produce
					// spacers for 5 and 6. Lines that fail to parse are logged and skipped without
					// moving blockLastIndex.
					if (blockLastIndex != -1)
					{
						var nextIndex = blockLastIndex + 1;
						var hasGap = nextIndex < index;

						if (hasGap)
						{
							AddSpacerToFile(result, blockLastIndex + 1, index - 1, dateTime);
						}
					}

					result.AppendLine(block);
					blockLastIndex = index;
				}
				catch (Exception e)
				{
					_logger.LogException(e, "Block could not be parsed during collation. Block: {0}", block);
				}
			}

			linesBuilt = result.ToString();
			return !string.IsNullOrEmpty(linesBuilt);
		}

		private void AddSpacerToFile(StringBuilder result, int startIndex, int endIndex, DateTime dateTime)
		{
			// A negative start writes nothing, as does a start past endIndex.
			if (startIndex < 0)
			{
				return;
			}

			for (var i = startIndex; i <= endIndex; i++)
			{
				result.AppendLine(GetFileContentsForIndex(i, dateTime));
			}
		}

		private string GetFileContentsForIndex(int index, DateTime dateTime)
		{
			// The slot index counts 5-minute steps from midnight of dateTime, so slot 12 gives a
			// block time of 01:00.
			var statBlock = new StatBlock(_knownFields, dateTime.Date.AddMinutes(index * 5));
			return GetFileContentsForIndex(index, statBlock);
		}

		/// <summary>
		/// Gets statistics for the provided date range.
		///
		/// Statistics are retrieved in the collation most appropriate
		/// for the date.
		/// </summary>
		/// <param name="fixtures"></param>
		/// <param name="timeFrom"></param>
		/// <param name="timeTo"></param>
		/// <param name="fetchBlocksFrom"></param>
		/// <param name="fetchBlockTimeRange"></param>
		/// <param name="requestedServer"></param>
		/// <returns></returns>
		public List<StatBlock> GetStatsForRange(List<StatView> fixtures, DateTime timeFrom, DateTime timeTo, DateTime fetchBlocksFrom, int fetchBlockTimeRange, string requestedServer)
		{
			// The time range becomes a slot count per returned block, and the server name is
			// normalised before the shared range logic runs.
			var fetchBlockCount = StatsRequestHelper.ToIntervalCount(fetchBlockTimeRange);
			requestedServer = ReplaceServerIfNecessary(requestedServer);
			return GetStatsForRange(timeFrom, timeTo, fetchBlocksFrom, fetchBlockCount, requestedServer);
		}

		private string ReplaceServerIfNecessary(string requestedServer)
		{
			var result = requestedServer;

			// "All servers" maps to the "Aggregated" server when the backend is distributed and
			// otherwise to null, the local server, as "This Server" does; the match is ordinal and
			// case-sensitive, and other names pass through.
			if (Statistics.IsAllServers(requestedServer))
			{
				result = backend.Distributed ? "Aggregated" : null;
			}
			else if (String.Equals(requestedServer, "This Server"))
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// Gets statistics for the provided date range.
		///
		/// Statistics are retrieved in the collation most appropriate
		/// for the date.
		/// </summary>
		/// <param name="timeFrom"></param>
		/// <param name="timeTo"></param>
		/// <param name="fetchBlocksFrom"></param>
		/// <param name="fetchBlockCount"></param>
		/// <param name="requestedServer"></param>
		/// <returns></returns>
		public List<StatBlock> GetStatsForRange(DateTime timeFrom, DateTime timeTo, DateTime fetchBlocksFrom, int fetchBlockCount, string requestedServer)
		{
			var startDate = timeFrom;
			var endDate = timeTo;
			var combinedBlocks = new List<StatBlock>();

			// Aggregated days are never collated by this method.
			var forAggregated = requestedServer != null && requestedServer.Equals("Aggregated");
			// Days before todayLimit, the date of fetchBlocksFrom less Statistics.DumpWindow, are
			// meant to come from day records.
			var todayLimit = fetchBlocksFrom.Subtract(Statistics.DumpWindow).Date;

			lock (_statBlockLock)
			{
				// How this works is that it raw statblocks from the twohour collation
				// When it hits a day, it will then use the day Stats instead.
				// This way we only go from one collation twohours and the otherday.
				for (var day = startDate.Date; day <= endDate; day = day.AddDays(1))
				{
					// Missing day records for old local or named-server days are built first, so
					// the branch below reads them as day records.
					if (day < todayLimit && !forAggregated && !IsCollatedData(day, requestedServer))
					{
						CollateDay(day, requestedServer);
					}

					List<StatBlock> statblocks;
					// Recent days that are not collated are read from two-hour records up to
					// fetchBlocksFrom; every other day, including old days whose collation
					// produced nothing, is read from its day record.
					if (day >= todayLimit && !IsCollatedData(day, requestedServer))
					{
						statblocks = GetSingleStatBlocksForDay(day, fetchBlocksFrom, fetchBlockCount, requestedServer);
					}
					else
					{
						statblocks = GetCollatedStatBlocksForDay(day, fetchBlocksFrom, fetchBlockCount, requestedServer);
					}

					// Empty days before fetchBlocksFrom's date become a full day of empty blocks,
					// so the result still carries a block for each interval.
					if ((statblocks.Count == 0) && (day < fetchBlocksFrom.Date))
					{
						statblocks = GetBlankData(day, fetchBlocksFrom, fetchBlockCount);
					}

					// Interior days are added whole; the first and last day are filtered to
					// [startDate, endDate). Example: from 06:00 on day 1 to midnight starting day
					// 3, day 1 keeps blocks from 06:00, day 2 is added whole, and day 3 is visited
					// but adds nothing, since none of its blocks is before endDate.
					if (day > startDate.Date && day.AddDays(1) <= endDate)
					{
						combinedBlocks.AddRange(statblocks);
					}
					else
					{
						if (statblocks.Count > 0)
						{
							var adjustedStatBlocks = ArrayUtils.FindAll(statblocks, sb =>
							{
								var time = sb.Time;
								var afterStart = (time >= startDate);
								var beforeEnd = (time < endDate);
								return afterStart && beforeEnd;
							});

							combinedBlocks.AddRange(adjustedStatBlocks);
						}
					}
				}
			}

			return combinedBlocks;
		}

		private List<StatBlock> GetSingleStatBlocksForDay(DateTime day, DateTime fetchBlocksFrom, int fetchBlockCount, string requestedServer)
		{
			var statblocks = new List<StatBlock>();

			var dayStart = day.Date;
			DateTime dayEnd;
			var nextDay = day.Date;
			// The day ends at its last tick, or earlier at fetchBlocksFrom, so no two-hour key
			// past that moment is read.
			dayEnd = nextDay.AddDays(1).AddTicks(-1);
			if (dayEnd > fetchBlocksFrom)
			{
				dayEnd = fetchBlocksFrom;
			}

			var singleStatBlocks = StatsRequestHelper.BuildStatsRange(dayStart, dayEnd, Statistics.Collation.TwoHourCollation, requestedServer);

			AddStatBlocksFromTwoHourBlocks(singleStatBlocks, day, fetchBlockCount, statblocks);

			return statblocks;
		}

		private void AddStatBlocksFromTwoHourBlocks(List<StatisticsCacheKey> singleStatBlocks, DateTime day, int fetchBlockCount, List<StatBlock> statblocks)
		{
			// index counts 5-minute slots across all of the day's two-hour records in order, so it
			// keeps running from one record to the next.
			var index = 0;
			var minutesPerFetch = fetchBlockCount * 5; // times 5 gives us 5 mins per block, times Y gives Y*5m per block
			foreach (StatisticsCacheKey t in singleStatBlocks)
			{
				var statsStr = StatBlockFileLines(t) ?? string.Empty;

				using (var reader = new StringReader(statsStr))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						int lineIndex;
						StatBlock statBlock;

						try
						{
							lineIndex = ParseIndexFromJSON(line);
						}
						catch (Exception e)
						{
							_logger.LogException(e, "Line missing index; ignoring. Line: '{0}'", line);
							continue;
						}

						// Slots missing before lineIndex are filled with empty blocks so the
						// grouping by fetchBlockCount stays aligned with slot numbers.
						for (; index < lineIndex; index++)
						{
							var currentStatBlock = new StatBlock(_knownFields, day.Date.AddMinutes(minutesPerFetch * statblocks.Count));
							CombineStatBlocks(currentStatBlock, statblocks, index, fetchBlockCount);
						}

						// A new block's time comes from how many output blocks exist: with
						// fetchBlockCount 3, minutesPerFetch is 15 and a block added when four
						// exist gets 01:00.
						statBlock = DeserializeFromString(day.Date.AddMinutes(minutesPerFetch * statblocks.Count), line);
						CombineStatBlocks(statBlock, statblocks, index, fetchBlockCount);
						index++;
					}
				}
			}
		}

		private List<StatBlock> GetCollatedStatBlocksForDay(DateTime day, DateTime fetchBlocksFrom, int fetchBlockCount, string requestedServer)
		{
			var statblocks = new List<StatBlock>();

			var dayBlock = StatsRequestHelper.CreateStatsRequest(day, Statistics.Collation.DayCollation, requestedServer);
			// Each line is taken as the next slot in order without reading its stored index; this
			// matches slots because CollateDay fills gaps before and between blocks.
			var fullStats = StatBlockFileLines(dayBlock) ?? string.Empty;

			var index = 0;
			var minsPerFetch = fetchBlockCount * 5;
			using (var reader = new StringReader(fullStats))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var statBlock = DeserializeFromString(day.Date.AddMinutes(statblocks.Count * minsPerFetch), line);
					CombineStatBlocks(statBlock, statblocks, index, fetchBlockCount);
					index++;
				}
			}

			// Old days are padded with empty blocks until all 1440 minutes are covered.
			AddBlankBeforeAndAfterLimits(statblocks, fetchBlocksFrom, day, fetchBlockCount);

			return statblocks;
		}

		private void CombineStatBlocks(StatBlock statBlock, List<StatBlock> statblocks, int index, int fetchBlockCount)
		{
			// Every fetchBlockCount-th slot starts a new output block and the rest are added into
			// the last one: with fetchBlockCount 3, slots 0 to 2 form one block and slot 3 starts
			// the next. fetchBlockCount must be at least 1, and the first call must use a multiple
			// of it so the list is not empty when indexed.
			if (index % fetchBlockCount == 0)
			{
				statblocks.Add(statBlock);
			}
			else
			{
				statblocks[statblocks.Count - 1] += statBlock;
			}
		}

		private List<StatBlock> GetBlankData(DateTime day, DateTime fetchBlocksFrom, int fetchBlockCount)
		{
			// Yields a full day of empty blocks for days before fetchBlocksFrom's date and an
			// empty list otherwise.
			var statblocks = new List<StatBlock>();

			AddBlankBeforeAndAfterLimits(statblocks, fetchBlocksFrom, day, fetchBlockCount);

			return statblocks;
		}

		private void AddBlankBeforeAndAfterLimits(List<StatBlock> statblocks, DateTime fetchBlocksFrom, DateTime day, int fetchBlockCount)
		{
			// Padding resumes where the existing blocks end: with fetchBlockCount 6 and 40 blocks,
			// requiredMinutes starts at 1200 and eight blocks from 20:00 to 23:30 are added.
			if (day < fetchBlocksFrom.Date)
			{
				var minutesPerFetch = fetchBlockCount * 5;
				var requiredMinutes = statblocks.Count * minutesPerFetch;
				while (requiredMinutes < 1440)
				{
					statblocks.Add(new StatBlock(_knownFields, day.Date.AddMinutes(requiredMinutes)));
					requiredMinutes += minutesPerFetch;
				}
			}
		}

		/// <summary>
		/// Gets the stored contents of every server for the provided date range,
		/// keyed by server.
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <param name="fetchBlocksFrom"></param>
		/// <returns></returns>
		public Dictionary<string, string> GetStatsDictionary(DateTime startDate, DateTime endDate, DateTime fetchBlocksFrom)
		{
			var time = startDate;
			var result = new Dictionary<string, string>();

			// The end is stretched to the last tick of its day, then capped at fetchBlocksFrom.
			endDate = endDate.AddDays(1).AddTicks(-1);
			if (endDate > fetchBlocksFrom)
			{
				endDate = fetchBlocksFrom;
			}

			while (time <= endDate)
			{
				// Times before fetchBlocksFrom's date use day records and later ones two-hour
				// records; the step in minutes is the collation's own value.
				var collation = time < fetchBlocksFrom.Date ? Statistics.Collation.DayCollation : Statistics.Collation.TwoHourCollation;
				var key = new StatisticsCacheKey(time, collation);
				var contents = backend.GetServerContents(key);
				// A server found under several keys keeps the contents of the last key read, since
				// each assignment overwrites the earlier entry.
				foreach (string server in contents.Keys)
				{
					result[server] = contents[server];
				}

				time = time.AddMinutes((int)collation);
			}

			return result;
		}

		/// <summary>
		/// Gets the list of servers with statistics
		/// </summary>
		/// <returns></returns>
		public List<string> GetAvailableServers()
		{
			return backend.ListServers();
		}

		private int ParseIndexFromJSON(string line)
		{
			int index = -1;

			if (line != string.Empty)
			{
				// The index is the integer before the first comma: "17,{...}" gives 17. An empty
				// line gives -1, while a line with no comma or a non-numeric prefix throws, which
				// callers catch.
				index = int.Parse(line.Substring(0, line.IndexOf(',')));
			}

			return index;
		}

		private int GetLastIndexFromFileContents(string fileContents)
		{
			int index = -1;

			// Returns the offset where the last line begins. Searching backward from Length - 4
			// skips the last line's own line break, so "0,{}\r\n1,{}\r\n" yields 6, the start of
			// "1,". A single line gives 0, and content of four characters or fewer gives -1,
			// meaning no stored line.
			if (fileContents.Length > 4)
			{
				index = fileContents.LastIndexOf("\n", fileContents.Length - 4);
				if (index == -1)
				{
					index = 0;
				}
				else
				{
					index++;
				}
			}

			return index;
		}

		private StatBlock DeserializeFromString(string jsonlineData)
		{
			return DeserializeFromString(DateTime.MinValue, jsonlineData);
		}

		private StatBlock DeserializeFromString(DateTime time, string jsonlineData)
		{
			StatBlock result = null;

			// On a parse failure the line is logged and replaced by an empty StatBlock at the
			// requested time, so such failures never reach callers; a null deserialised value
			// would fail at the Time assignment and be replaced the same way.
			Action<Exception, string> LogFormatException = (e, m) =>
			{
				_logger.LogException(e, m, jsonlineData);
				result = new StatBlock(_knownFields, time);
			};

			try
			{
				int throwAwayIndex;
				result = DeserializeFromString(jsonlineData, out throwAwayIndex);
				// The stored time is overwritten with the caller's time; the one-argument overload
				// passes DateTime.MinValue.
				result.Time = time;
			}
			catch (JSONFormatException e)
			{
				LogFormatException(e, "Input JSON string is invalid, replacing with an empty placeholder. Invalid JSON: {0}");
			}
			catch (UnknownJSONTypeException e)
			{
				LogFormatException(e, "Type in the input JSON string was not recognized, replacing with an empty placeholder. JSON string: {0}");
			}
			catch (UnexpectedArgumentException e)
			{
				LogFormatException(e, "Input line is invalid, replacing with an empty placeholder. Invalid line: {0}");
			}
			catch (Exception e)
			{
				// For unexpected exceptions the raw line is also logged at Info level.
				_logger.Info(jsonlineData);
				LogFormatException(e, "Unexpected error when deserializing stat block, replacing with an empty placeholder. Invalid line: {0}");
			}

			return result;
		}

		private StatBlock DeserializeFromString(string jsonlineData, out int index)
		{
			// Lines have the form "index,json": the index is read first, then the JSON after the
			// first comma is deserialised into a StatBlock.
			index = ParseIndexFromJSON(jsonlineData);
			var comma = jsonlineData.IndexOf(',');
			if (comma < 0)
			{
				throw new UnexpectedArgumentException("Expected comma in StatBlock string");
			}

			var propertyString = jsonlineData.Substring(comma + 1);
			return JSONFormatter.Deserialize<StatBlock>(propertyString);
		}

		private string GetFileContentsForIndex(int index, StatBlock statBlock)
		{
			// Writes the index, a comma and the StatBlock's string form, which must be JSON that
			// JSONFormatter can read back in DeserializeFromString.
			return string.Format("{0},{1}", index, statBlock);
		}

		private int GetBlockIndexForTime(DateTime time, Statistics.Collation collation)
		{
			// The collation value is its length in minutes, so dividing by 5 gives slots per
			// block; integer division then rounds the slot down to its block start: with 24 slots
			// per block, slot 30 becomes 24.
			var indicesPerCollation = (int)collation / 5;
			var statIndex = Statistics.ToStatIndex(time);
			var accurateIndex = statIndex / indicesPerCollation * indicesPerCollation;
			return accurateIndex;
		}

		private string StatBlockFileLines(StatisticsCacheKey statBlock)
		{
			return StatBlockFileLines(statBlock, false);
		}

		private string StatBlockFileLines(StatisticsCacheKey statBlock, bool excudeUnlessCollated)
		{
			// Requests for the "Aggregated" server always go to AggregateAndStore, whatever the
			// flag says; otherwise the flag chooses GetStoredContent over GetContent.
			if (statBlock.Server != null && statBlock.Server.Equals("Aggregated"))
			{
				return backend.AggregateAndStore(statBlock);
			}

			if (excudeUnlessCollated)
			{
				return backend.GetStoredContent(statBlock);
			}

			return backend.GetContent(statBlock);
		}

		private bool IsCollatedData(DateTime dateTime, string requestedServer)
		{
			// A day counts as collated only when its stored day record is non-empty and is not the
			// "Needs Collation" marker.
			var block = StatsRequestHelper.CreateStatsRequest(dateTime, Statistics.Collation.DayCollation, requestedServer);
			var result = backend.GetStoredContent(block);
			return !string.IsNullOrEmpty(result) && !result.Equals("Needs Collation");
		}
	}
}
