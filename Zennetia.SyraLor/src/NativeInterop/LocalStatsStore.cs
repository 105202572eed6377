using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.SyraLor.Diagnostics;

namespace NativeInterop
{
	/// <summary>
	/// Statistics kept in files on this server: the content of a key is the file
	/// "&lt;prefix&gt;&lt;key&gt;.txt". This server is the only one it knows.
	/// </summary>
	internal class LocalStatsStore : StatisticsStoreBase
	{
		readonly string prefix;
		readonly ILogger logger;

		public LocalStatsStore(string dataFilePrefix, ILogger logger, string statisticsType)
			: base(statisticsType)
		{
			prefix = dataFilePrefix;
			this.logger = logger;
		}

		string PathOf(StatisticsCacheKey key)
		{
			return prefix + key.Key + ".txt";
		}

		public override void Remove(StatisticsCacheKey statistics)
		{
			try
			{
				File.Delete(PathOf(statistics));
			}
			catch (IOException e)
			{
				logger.LogException(e, "Could not remove statistics {0}", statistics.Key);
			}
		}

		public override void RemoveRange(List<StatisticsCacheKey> statisticsList)
		{
			statisticsList.ForEach(Remove);
		}

		public override bool TryStore(StatisticsCacheKey statisticsKey)
		{
			return !File.Exists(PathOf(statisticsKey));
		}

		public override string GetContent(StatisticsCacheKey statisticsKey)
		{
			var path = PathOf(statisticsKey);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public override string GetStoredContent(StatisticsCacheKey statisticsKey)
		{
			return GetContent(statisticsKey);
		}

		public override void StoreContent(StatisticsCacheKey statisticsKey, string aggregatedContent)
		{
			var path = PathOf(statisticsKey);
			var directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
			File.WriteAllText(path, aggregatedContent);
		}

		public override void StoreInner(StatisticsCacheKey statisticsKey, string aggregatedContent)
		{
			StoreContent(statisticsKey, aggregatedContent);
		}

		/// <summary>
		/// The local files are the inner store, so there is nothing to copy.
		/// </summary>
		public override void CacheFromInner(StatisticsCacheKey statisticsKey)
		{
		}

		public override string AggregateAndStore(StatisticsCacheKey statisticsKey)
		{
			return GetContent(statisticsKey);
		}

		public override List<string> ListServers()
		{
			return new List<string> { Environment.MachineName };
		}

		public override Dictionary<string, string> GetServerContents(StatisticsCacheKey statisticsKey)
		{
			return new Dictionary<string, string> { { Environment.MachineName, GetContent(statisticsKey) } };
		}
	}
}
